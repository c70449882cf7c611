/*
 * Streams pings from an echologger file: each enumeration opens the file with shared read access,
 * passes it to a new echologger_ping_reader until the stream is exhausted, and yields each
 * non-null ping.
 */
using System.Collections.Generic;
using System.IO;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    public class native_echologger_log_reader : native_sonar_log_reader
    {
        private readonly string _full_filename;

        public native_echologger_log_reader(string full_filename)
        {
            _full_filename = full_filename;
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            using (var reader = new BinaryReader(new FileStream(_full_filename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                echologger_ping_reader pingReader = new echologger_ping_reader();

                // read_ping must consume bytes on every call, since the loop ends only when the
                // position reaches the length.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var ping = pingReader.read_ping(reader);
                    Progress = (double)(100L * reader.BaseStream.Position) / reader.BaseStream.Length;

                    if (ping != null)
                        yield return ping;
                }
            }
        }
    }
}
