/*
 * Parses one SL2 ping record at the reader's current position into LowrancePingData. The record
 * begins with its own file offset, which is checked against the stream position plus file_offset
 * to detect misalignment. Fields are then read in a fixed order: limits and depth are converted
 * from feet to metres, and coordinates from Lowrance mercator metres to degrees. The sample bytes
 * follow the header. A misaligned record, a channel outside 0 to 5, a negative length or any
 * exception yields null.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;
using Math = System.Math;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class Sl2PingReader : IPingReader
    {
        /// <summary>
        /// When set, the two mercator coordinates are exchanged before conversion.
        /// </summary>
        private readonly bool _swapLatLon;

        internal Sl2PingReader(bool swapLatLon = false)
        {
            _swapLatLon = swapLatLon;
        }

        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            try
            {
                var start = reader.BaseStream.Position;

                var ping_num = reader.ReadInt32();
                // For example, a record read at stream position 4096 with file_offset 0 must begin
                // with 4096. A leading zero is also accepted, and then the second int must be zero
                // too.
                var offset_matches = start + file_offset == ping_num;
                if (!offset_matches && ping_num != 0)
                    return null;
                var ping_num2 = reader.ReadInt32();
                if (!offset_matches && ping_num2 != 0)
                    return null;
                reader.ReadBytes(20);
                var header_length = reader.ReadInt16();
                reader.ReadInt16();
                var channel = reader.ReadInt16();
                // For an out-of-range channel, the rest of the declared header, counted from the
                // record start, is skipped before returning null; the sample bytes are not
                // skipped.
                if (channel < 0 || channel > 5)
                {
                    var skip = header_length - (reader.BaseStream.Position - start);
                    reader.ReadBytes(Math.Max(0, (int) skip));
                    return null;
                }
                var ping_length = reader.ReadInt16();
                reader.ReadInt32();
                // These values are in centimetres here and are divided by 100 in the result,
                // giving metres.
                var upper_limit = UnitsConversion.feet_to_cm(reader.ReadSingle());
				var lower_limit = UnitsConversion.feet_to_cm(reader.ReadSingle());

                reader.ReadBytes(5);
                reader.ReadByte();
                reader.ReadBytes(10);
                double depth = UnitsConversion.feet_to_cm(reader.ReadSingle());
                reader.ReadBytes(32);
                var speed_knots = reader.ReadSingle();
                reader.ReadSingle();
                var gc_x = reader.ReadInt32();
                var gc_y = reader.ReadInt32();
                if (_swapLatLon)
                {
                    var temp = gc_y;
                    gc_y = gc_x;
                    gc_x = temp;
                }
                var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(gc_x);
                var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(gc_y);
                // This later float replaces the speed read above, so only this one reaches the
                // result.
                speed_knots = reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
                var heading = reader.ReadSingle();
                reader.ReadBytes(8);
                var time_ms = reader.ReadInt32();
                // This counts the bytes actually consumed, which can differ from the declared
                // header_length.
                var actual_header_length = (int) (reader.BaseStream.Position - start);
                if (ping_length < 0)
                {
                    var skip = header_length - (reader.BaseStream.Position - start);
                    reader.ReadBytes((int) skip);
                    return null;
                }
                var ping_bytes = reader.ReadBytes(ping_length);
                // is_initialized comes last in the initializer, because its setter reads the
                // limits and bytes assigned before it.
                return new LowrancePingData((eSonarType)channel)
                {
                    latitude = latitude,
                    longitude = longitude,
                    heading = heading,
                    depth_m = depth/100,
                    time_ms = time_ms,
                    ping_bytes = ping_bytes,
                    upper_limit = upper_limit / 100.0,
                    lower_limit = lower_limit / 100.0,
                    file_index = start,
                    ping_length = ping_length,
                    header_length = actual_header_length,
                    channel = (eSonarType)channel,
                    has_valid_sonar = true,
                    speed_knots = speed_knots,
                    has_valid_position = true,
                    is_initialized = true
                };
            }
            catch (Exception)
            {
                // Any exception, including reading past the end of the stream, becomes null.
                return null;
            }
        }
    }
}
