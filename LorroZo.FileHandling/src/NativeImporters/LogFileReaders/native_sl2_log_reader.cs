using System;
using System.Collections.Generic;
using System.IO;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    /// <summary>
    /// Reads SL2 files: an 8-byte file header, then ping records, dropping pings whose time jumps
    /// by 2 minutes or more from the last kept ping.
    /// </summary>
    public class native_sl2_log_reader : native_sonar_log_reader
    {
        private readonly string _full_filename;

        public native_sl2_log_reader(string full_filename)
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
                var ping_reader = new Sl2PingReader(false);

                // inserts a depth value if the ping doesn't have one.
                var last_valid_depth = 0.0;
                var last_valid_depth_time = 0;

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var p = ping_reader.read_ping(reader);

                    if (p != null)
                    {
                        // A ping is dropped if its time differs from the last kept time by 120000
                        // ms or more in either direction, and a dropped ping does not move
                        // last_time_stamp, so one bad time does not throw out the pings after it.
                        if (last_time_stamp == -1 || Math.Abs(p.time_ms - last_time_stamp) < 120000) // the scanlogger file time can go backwards. i think it's up to 2 mins.
                        {
                            last_time_stamp = p.time_ms;

                            // A zero depth is replaced with the last non-zero depth; before any
                            // non-zero depth has been seen it stays 0.
                            if (MathUtils.within_epsilon(p.depth_m, 0))
                            {
                                // the file has a depth of 0 on a stuffed channel. replace it with the last known good
                                // depth to avoid double plotting of the downscan channels.
                                if (last_valid_depth != 0)
                                    p.depth_m = last_valid_depth;
                            }
                            else
                            {
                                last_valid_depth_time = p.time_ms;
                                last_valid_depth = p.depth_m;
                            }

                            // Progress is only updated for kept pings, so a long run of dropped
                            // pings leaves it unchanged.
                            Progress = (double)(100L * reader.BaseStream.Position) / reader.BaseStream.Length;
                            if (p != null)
                                yield return p;
                        }
                    }
                }
            }
        }
    }
}
