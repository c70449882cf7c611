/*
 * Reads pings from an SL3 log and recovers the file's absolute start time. Enumeration skips an
 * 8-byte file header, lets Sl3PingReader read records until the stream ends, drops pings whose
 * time jumps two minutes or more from the last kept one, and fills zero depths with the last
 * non-zero depth before yielding each ping.
 */
using System.Collections.Generic;
using System.IO;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    public class native_sl3_log_reader : native_sonar_log_reader
    {
        private readonly string _full_filename;

        /// <summary>
        /// Reads the int32 after the first 8 bytes; if it is neither 0 nor 8 (the offset just
        /// reached) MinValue is returned. Otherwise the Unix seconds at offset 48 are kept only if
        /// after the 2012 cutoff and before ten days past now, and any other value falls back to
        /// the current time.
        /// </summary>
        public static System.DateTimeOffset AbsoluteFileStartTime(string fullFilename)
        {
            using (var reader = new BinaryReader(new FileStream(fullFilename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                reader.ReadInt64();
                var position = reader.BaseStream.Position;

                int zero = reader.ReadInt32();

                if ((position != zero) && (zero != 0))
                    return System.DateTimeOffset.MinValue;

                // the system start time is the earliest available time for any unit uptime in the file.
                reader.ReadBytes(36);

                var system_start_time = System.DateTimeOffset.FromUnixTimeSeconds(reader.ReadInt32());

                if (system_start_time > new System.DateTimeOffset(new System.DateTime(2012, 1, 1)) &&
                    system_start_time < System.DateTimeOffset.Now + new System.TimeSpan(10, 0, 0, 0))
                    return system_start_time;
            }

            return System.DateTimeOffset.Now;
        }

        public native_sl3_log_reader(string full_filename)
        {
            _full_filename = full_filename;
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            using (var reader = new BinaryReader(new FileStream(_full_filename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                //
                // read file header.
                reader.ReadBytes(8);

                var last_time_stamp = -1;
                var ping_reader = new Sl3PingReader();

                // inserts a depth value if the ping doesn't have one.
                var last_valid_depth = 0.0;
                var last_valid_depth_time = 0;

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var p = ping_reader.read_ping(reader);

                    if (p != null)
                    {
                        // A ping passes when no time is kept yet, when either time is
                        // int.MinValue, or when it lies within 120000 ms of the last kept time.
                        // Example: with 50000 kept, 200000 differs by 150000 and is dropped, while
                        // 160000 passes.
                        if (last_time_stamp == -1 || last_time_stamp == int.MinValue || p.time_ms == int.MinValue ||
                            System.Math.Abs(p.time_ms - last_time_stamp) <
                            120000) // the scanlogger file time can go backwards. i think it's up to 2 mins.
                        {
                            try
                            {
                                // Math.Abs throws OverflowException for int.MinValue, so a ping
                                // with that time passes the check above but lands in the catch and
                                // is skipped without being yielded or changing last_time_stamp.
                                last_time_stamp = System.Math.Abs(p.time_ms);

                                // Example: depths 4.1, 0, 0 come out as 4.1, 4.1, 4.1; zeros seen
                                // before any non-zero depth stay 0.
                                if (MathUtils.within_epsilon(p.depth_m, 0))
                                {
                                    // the file has a depth of 0 on a stuffed channel. replace it with the last known good
                                    // depth to avoid double plotting of the downscan channels.
                                    if (!MathUtils.within_epsilon(last_valid_depth, 0))
                                        p.depth_m = last_valid_depth;
                                }
                                else
                                {
                                    last_valid_depth_time = p.time_ms;
                                    last_valid_depth = p.depth_m;
                                }

                                Progress = (double)(100L * reader.BaseStream.Position) / reader.BaseStream.Length;
                            }
                            catch (System.Exception)
                            {
                                continue;
                            }

                            yield return p;
                        }
                    }
                }
            }
        }
    }
}
