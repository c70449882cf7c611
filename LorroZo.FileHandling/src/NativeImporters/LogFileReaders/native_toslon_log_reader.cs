/*
 * Streams pings from a .tsl2 file: each enumeration opens the file, skips a 64-byte header and
 * passes the reader to a new toslon_ping_reader until the stream ends, yielding each non-null
 * ping.
 */
using System.Collections.Generic;
using System.IO;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    internal class native_toslon_log_reader : native_sonar_log_reader
    {
        private readonly string _full_filename;

        public short row_length { get; private set; }

        public bool valid_sonar { get; private set; }

        public native_toslon_log_reader(string full_filename)
        {
            _full_filename = full_filename;
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            var pingReader = new toslon_ping_reader();

            using (BinaryReader reader = new BinaryReader(new FileStream(_full_filename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                reader.ReadBytes(64); // the fields in the file header before the ping records aren't used.

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var ping = pingReader.read_ping(reader);
                    // Example: 3200 of 6400 bytes read gives 50; read_ping must advance the
                    // stream, as the loop ends only at the stream's length.
                    Progress = (double)(100L * reader.BaseStream.Position) / reader.BaseStream.Length;

                    if (ping != null)
                        yield return ping;
                }
            }
        }
    }
}
