/*
 * Parses one SL3 ping record at the reader's position into LowrancePingData. It checks the
 * record's leading offset, rejects channels outside 0 to 5, reads limits, depth, position, heading
 * and time, then reads the sample bytes so that they end where the declared header ends, whenever
 * the header extends past the fields read. Speed is always 0 in the result, and any exception
 * yields null.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class Sl3PingReader : IPingReader
    {
        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            try
            {
                var start = reader.BaseStream.Position;
                var ping_num = reader.ReadInt32();
                // Only the first int is checked: it must equal the stream position plus
                // file_offset, or be zero.
                if (start + file_offset != ping_num && ping_num != 0)
                    return null;
                reader.ReadInt32();
                var header_length = reader.ReadInt16();
                reader.ReadInt16();
                var channel = reader.ReadInt16();
                if (channel < 0 || channel > 5)
                {
                    // For an out-of-range channel, the rest of the declared header is skipped
                    // before returning null.
                    var skip = header_length - (reader.BaseStream.Position - start);
                    reader.ReadBytes(Math.Max(0, (int)skip));
                    return null;
                }
                reader.ReadInt16();
                reader.ReadInt32();
                var upper_limit = UnitsConversion.feet_to_cm(reader.ReadSingle());
                var lower_limit = UnitsConversion.feet_to_cm(reader.ReadSingle());
                reader.ReadBytes(12);
                var epoch_time = reader.ReadInt32();
                var timestamp = DateTimeOffset.FromUnixTimeSeconds(epoch_time);
                var data_length = reader.ReadInt16();
                reader.ReadInt16();
                var bottom_depth = UnitsConversion.feet_to_cm(reader.ReadSingle());
                reader.ReadBytes(40);
                var gc_x = reader.ReadInt32();
                var gc_y = reader.ReadInt32();
                var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(gc_x);
                var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(gc_y);
                reader.ReadSingle();
                float heading = reader.ReadSingle();
                reader.ReadBytes(16);
                int time_ms = reader.ReadInt32();
                reader.ReadBytes(36);
                // Bytes consumed by the fields above, stored as the ping's header length.
                int actual_header_length = (int)(reader.BaseStream.Position - start);
                if (data_length < 0)
                {
                    var skip = header_length - (reader.BaseStream.Position - start);
                    reader.ReadBytes((int)skip);
                    return null;
                }
                else
                {
                    // remaining is the number of declared header bytes not yet read. For example,
                    // header_length 168, 128 bytes consumed and data_length 20 give remaining 40,
                    // so 20 bytes are skipped and the samples fill the last 20. If remaining does
                    // not exceed data_length, the samples are read from the current position.
                    long remaining = header_length - (reader.BaseStream.Position - start);
                    if (remaining > data_length)
                        reader.ReadBytes((int)(remaining - data_length));
                }
                var ping_bytes = reader.ReadBytes((int)data_length);
                
                var upper_limit_metres = upper_limit / 100.0;
                var lower_limit_metres = lower_limit / 100.0;
                
                // Limits and depth go from centimetres to metres; is_initialized stays last so its
                // factor sees the bytes and limits.
                return new LowrancePingData((eSonarType)channel)
                {
                    latitude = latitude, 
                    longitude = longitude, 
                    heading = heading, 
                    depth_m = bottom_depth / 100.0,
                    time_ms = time_ms,
                    ping_bytes = ping_bytes,
                    upper_limit = upper_limit_metres, 
                    lower_limit = lower_limit_metres,
                    file_index = start, 
                    ping_length = data_length, 
                    header_length = actual_header_length,
                    channel = (eSonarType)channel, 
                    has_valid_sonar = true,
                    speed_knots = 0, 
                    has_valid_position = true,
                    is_initialized = true
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
