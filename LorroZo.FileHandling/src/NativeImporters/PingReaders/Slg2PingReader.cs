/*
 * Parses one record of the SLG2 layout at the reader's position into LowrancePingData. It checks
 * the record's leading offset, skips the declared header and returns null for channels above 5,
 * reads lower limit and depth in feet, position and time, skips padding before the sample bytes
 * and reads them. The upper limit is always zero, the result's heading is zero even though one is
 * read, and header_length in the result is fixed at 144.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class Slg2PingReader : IPingReader
    {

        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            try
            {
                long start = reader.BaseStream.Position;
                int ping_start = reader.ReadInt32();
                // The record's first int must equal the stream position plus file_offset, or be
                // zero.
                if (ping_start != start + file_offset && ping_start != 0)
                {
                    return null;
                }
                reader.ReadBytes(24);
                short header_length = reader.ReadInt16();
                reader.ReadInt16();
                // The channel is a single unsigned byte, so only the upper bound needs checking.
                byte channel = reader.ReadByte();           // channel number
                if (channel > 5)
                {
                    var skip = header_length - (reader.BaseStream.Position - start);
                    reader.ReadBytes((int)Math.Max(0, skip));
                    return null;
                }
                // The upper limit is not read in this layout, so the index mapping spans 0 to
                // lower_limit.
                float upper_limit = 0f;
                reader.ReadByte();
                var ping_length = reader.ReadInt16();

                var unknown_long = reader.ReadUInt32();
                reader.ReadBytes(4);
                float lower_limit = UnitsConversion.feet_to_cm(reader.ReadSingle());
                reader.ReadBytes(16);
                float depth = UnitsConversion.feet_to_cm(reader.ReadSingle());
                reader.ReadBytes(32);
                var speed = reader.ReadSingle();
                var heading = reader.ReadSingle();
                var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
                var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
                reader.ReadBytes(24);
                uint time_ms = reader.ReadUInt32();

                // If the declared header extends past the fields read, bytes are skipped so the
                // samples end where the header ends. For example, 50 bytes remaining and
                // ping_length 30 skip 20 bytes.
                var remaining = header_length - (reader.BaseStream.Position - start);
                if (remaining > ping_length)
                    reader.ReadBytes((int)(remaining - ping_length));

                byte[] ping_bytes = reader.ReadBytes(ping_length);
                // is_initialized stays last so the depth factor sees the limits and bytes set
                // before it.
                return new LowrancePingData((eSonarType)channel)
                {
                    latitude = latitude, 
                    longitude = longitude, 
                    heading = 0,
                    depth_m = depth / 100,
                    time_ms = (int)time_ms,
                    ping_bytes = ping_bytes,
                    upper_limit = upper_limit / 100,
                    lower_limit = lower_limit / 100, 
                    file_index = start,
                    ping_length = ping_length, 
                    header_length = 144, 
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
