/*
 * Reads one little-endian record tagged ED24 from an echo-sounder log and returns it as
 * LowrancePingData on the downscan channel. Times are relative to the first record this instance
 * parsed, so that record has time_ms 0.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    internal class echologger_ping_reader : IPingReader
    {
        /// <summary>
        /// Time of the first parsed record; later records report time_ms relative to it.
        /// </summary>
        private DateTimeOffset _startTimeUTC = DateTimeOffset.MinValue;
        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            try
            {
                var tag = new string(reader.ReadChars(4));
                // A wrong tag returns null after four characters are already consumed. Reading
                // past the end, or any other exception, also returns null.
                if (!tag.Contains("ED24")) return null;
                reader.ReadInt32();
                reader.ReadInt32();
                var milliseconds = reader.ReadInt32();
                var seconds = reader.ReadInt32();
                // Seconds and milliseconds since 1970-01-01 UTC. A record 10 s and 500 ms after
                // the first gives time_ms 10500.
                var current_time = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromSeconds(0))
                                 + TimeSpan.FromSeconds(seconds)
                                 + TimeSpan.FromMilliseconds(milliseconds);
                if (_startTimeUTC == DateTimeOffset.MinValue)
                    _startTimeUTC = current_time;
                
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                var pingLength = reader.ReadInt32();
                var lowerLimit = reader.ReadSingle();
                var frequency = reader.ReadInt32();
                reader.ReadInt32();
                var depth = reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
                var lat = reader.ReadSingle();
                var lon = reader.ReadSingle();
                reader.ReadInt32();
                reader.ReadSingle();
                reader.ReadSingle();
                // Each sample is stored as a 16-bit value, but only its low byte is kept, so 300
                // becomes 44.
                var pingBytes = new byte[pingLength];
                for (int i = 0; i < pingLength; i++)
                {
                    var val = reader.ReadInt16();
                    pingBytes[i] = (byte) val;
                }

                return new LowrancePingData(eSonarType.LowranceDownscan)
                {
                    frequency = frequency,
                    latitude = MathUtils.to_degrees(lat),
                    longitude = MathUtils.to_degrees(lon),
                    heading = 0,
                    depth_m = depth,
                    time_ms = (int)(current_time - _startTimeUTC).TotalMilliseconds,
                    ping_bytes = pingBytes,
                    upper_limit = 0,
                    lower_limit = lowerLimit,
                    ping_length = pingLength,
                    channel = eSonarType.LowranceDownscan,
                    has_valid_sonar = true,
                    speed_knots = 0,
                    has_valid_position = true,
                    is_initialized = true
                };

            }
            catch (Exception) { return null; }
        }
    }
}
