/*
 * Reads SLG sonar logs: the constructor opens the file once for its version, row length and
 * sonar-valid flag, and each enumeration skips the file header and hands records to a ping reader
 * chosen by version. AbsoluteFileStartTime reads a start time from version 2 files only.
 */
using System.Collections.Generic;
using System.IO;
using LorroZo.FileHandling.NativeImporters.PingReaders;

using System;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    public class native_slg_log_reader : native_sonar_log_reader
    {
        private readonly string _full_filename;

        public short row_length { get; private set; }

        public bool valid_sonar { get; private set; }

        private readonly short _slgVersion;

        private readonly int _fileHeaderSize;

        /// <summary>
        /// Opening here means a missing or unreadable file throws at construction. Version 1 files
        /// have a 10-byte header and every other version 8 bytes; valid_sonar is true only when the
        /// fourth int16 is 0.
        /// </summary>
        public native_slg_log_reader(string full_filename)
        {
            _full_filename = full_filename;

            using (BinaryReader reader =
                new BinaryReader(new FileStream(_full_filename, System.IO.FileMode.Open, FileAccess.Read,
                    FileShare.Read)))
            {
                _slgVersion = reader.ReadInt16();
                reader.ReadInt16();
                _fileHeaderSize = _slgVersion == 1 ? 10 : 8;

                row_length = reader.ReadInt16();
                valid_sonar = reader.ReadInt16() == 0;
                reader.ReadInt16();
            }
        }

        public static System.DateTimeOffset AbsoluteFileStartTime(string fullFilename)
        {
            using (BinaryReader reader = new BinaryReader(new FileStream(fullFilename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                // Only version 2 is handled: 66 bytes on, Unix seconds at offset 68 are kept only
                // between the 2012 cutoff and ten days past now; every other case returns
                // MinValue.
                if (reader.ReadInt16() == 2)
                {
                    // skip down to the information to get the time offset of the file.
                    reader.ReadBytes(66);

                    // the system start time is the earliest available time for any unit uptime in the file.
                    var system_start_time = System.DateTimeOffset.FromUnixTimeSeconds(reader.ReadInt32());

                    if (system_start_time > new System.DateTimeOffset(new System.DateTime(2012, 1, 1)) &&
                        system_start_time < System.DateTimeOffset.Now + new System.TimeSpan(10, 0, 0, 0))
                        return system_start_time;
                }
            }

            return System.DateTimeOffset.MinValue;
        }
        
        /// <summary>
        /// Version 1 gets SlgPingReader, which is handed this reader; every other version gets
        /// Slg2PingReader.
        /// </summary>
        private IPingReader createPingReader()
        {
            if(_slgVersion == 1)
                return new SlgPingReader(this);

            return new Slg2PingReader();
        }

        /// <summary>
        /// A new ping reader is made per enumeration, so any state it holds never carries into a
        /// later enumeration.
        /// </summary>
        public override IEnumerator<PingData> GetEnumerator()
        {
            //
            // the object that has the semantics for reading sonar pings.
            var pingReader = createPingReader();
            
            using (var reader = new BinaryReader(new FileStream(_full_filename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                //
                // read the file header.
                reader.ReadBytes(_fileHeaderSize);

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var p = pingReader.read_ping(reader);
                    Progress = (double)(100L * reader.BaseStream.Position) / reader.BaseStream.Length;

                    if (p != null)
                        yield return p;
                }
            }
        }
    }
}
