/*
 * Adapts the SLG log format to the ping reader interface. Each call parses one row, whose fixed
 * length comes from the owning log reader, through slg_row. A valid row is wrapped in
 * LowrancePingData on the slg_sonar channel, and an invalid one gives null. last_time carries the
 * previous row's time between calls, so one instance reads one log's rows in order.
 */
using System.IO;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.LogFileReaders;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class SlgPingReader : IPingReader
    {
        private readonly native_slg_log_reader slg_log_reader;
        /// <summary>
        /// -1 marks that no previous row time is known; slg_row updates it through the ref
        /// argument.
        /// </summary>
        private int last_time = -1;

        internal SlgPingReader(native_slg_log_reader slg_log_reader)
        {
            this.slg_log_reader = slg_log_reader;
        }
        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            var slg_row = new slg_row(reader, slg_log_reader.row_length, ref last_time);

            if (slg_row.Valid)
            {
                // Depth and lower limit arrive in centimetres and are divided by 100. The upper
                // limit is 0, so the depth factor spans 0 to lower_limit.
                return new LowrancePingData(eSonarType.slg_sonar)
                {
                    latitude = slg_row.Latitude, 
                    longitude = slg_row.Longitude, 
                    heading = 0,
                    depth_m = slg_row.Depth / 100, 
                    time_ms = slg_row.TimeOffset, 
                    ping_bytes = slg_row.Data,

                    upper_limit = 0, 
                    lower_limit = slg_row.LowerLimit / 100, 
                    file_index = slg_row.start,
                    ping_length = slg_row.ping_length,
                    header_length = slg_row.header_length,
                    has_valid_sonar = slg_log_reader.valid_sonar,
                    speed_knots = slg_row.Speed,
                    has_valid_position = slg_row.position_valid,
                    channel = eSonarType.slg_sonar,
                    is_initialized = true

                };
            }
            else
            {
                    return null;
            }
        }
    }

    
}
