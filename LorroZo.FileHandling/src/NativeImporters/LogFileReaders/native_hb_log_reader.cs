using System;
using System.Collections.Generic;
using System.IO;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    /// <summary>
    /// Maps each ping's byte offset in a SON file to the length of its data, taken from the
    /// matching IDX file next to it.
    /// </summary>
    public class hb_index_file
    {
        private Dictionary<long, long> _ping_slots;

        internal hb_index_file(string son_filename)
        {
            read_file_index(son_filename);
        }

        /// <summary>
        /// Created on first use, so a missing or empty index still gives an empty dictionary rather
        /// than null.
        /// </summary>
        public Dictionary<long, long> ping_slots
        {
            get
            {
                if (_ping_slots == null)
                    _ping_slots = new Dictionary<long, long>();
                return _ping_slots;
            }
        }

        private void read_file_index(string full_son_filename)
        {
            // the IDX file indicates the byte offset from the start of the SON file for each sonar ping, so adjacent
            // offsets give the length of each ping's data.
            //
            // everything, including the byte offsets, is big-endian.

            using (BinaryReader reader =
                new BinaryReader(new FileStream(Path.Combine(Path.GetDirectoryName(full_son_filename),
                        Path.GetFileNameWithoutExtension(full_son_filename) + ".IDX"), FileMode.Open, FileAccess.Read,
                    FileShare.Read)))
            {
                var index_offsets = new List<int>();

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // Each index record is 8 bytes: the first 4 are skipped and the second 4 are
                    // the big-endian offset, which is byte-swapped.
                    reader.ReadInt32();
                    index_offsets.Add(Core.Utils.TypeExtensions.swap_bytes(reader.ReadInt32()));
                }

                // get the lengths from the index file.
                for (int i = 0; i < index_offsets.Count - 1; i++)
                    ping_slots[index_offsets[i]] = index_offsets[i + 1] - index_offsets[i];

                // the last ping doesn't have a valid byte offset to the next ping - we can work out the length from the end of the file.
                if (index_offsets.Count > 0)
                    ping_slots[index_offsets[index_offsets.Count - 1]] =
                        new FileInfo(full_son_filename).Length - index_offsets[index_offsets.Count - 1];
            }
        }
    }

    /// <summary>
    /// Reads one SON file, which holds a single channel chosen by its file name, using speed of
    /// sound to turn ping length into depth.
    /// </summary>
    public class native_hb_log_reader : native_sonar_log_reader
    {
        private string _full_filename;

        public hb_index_file file_index { get; private set; }

        private readonly sonar_log_import_options options;

        public int channel { get; private set; }

        public double speed_of_sound { get; private set; }

        public native_hb_log_reader(string full_filename, sonar_log_import_options options)
        {
            initialise(full_filename, calculate_speed_of_sound(options.WaterTempC, options.WaterType));
        }

        public native_hb_log_reader(string full_filename, SonarDBSegmentInfo index_entry)
        {
            initialise(full_filename, speed_of_sound_from_index_entry(index_entry));
        }

        private void initialise(string full_filename, double speed_of_sound)
        {
            _full_filename = full_filename;
            this.speed_of_sound = speed_of_sound;

            channel = channel_for_filename(full_filename);

            try
            {
                // A missing or unreadable IDX file is not an error: the reader still works with
                // file_index set to null.
                file_index = new hb_index_file(full_filename);
            }
            catch (Exception)
            {
                file_index = null;
            }
        }

        /// <summary>
        /// With no index entry the result is the fresh water value at 20 °C; otherwise it is worked
        /// out back from the stored ping length and lower limit.
        /// </summary>
        private static double speed_of_sound_from_index_entry(SonarDBSegmentInfo index_entry)
        {
            // if we have an index entry set then return the speed of sound based on that information, otherwise just
            // return the speed of sound for fresh water at 20 degrees.
            var ss = calculate_speed_of_sound(20, eWaterType.Fresh);

            if (index_entry != null)
                ss = 76923 / (index_entry.PingLength / index_entry.LowerLimit);
            return ss;
        }

        /// <summary>
        /// Names are checked in this order and by substring anywhere in the path, so a folder name
        /// holding "B001" picks that channel for every file in it. No match gives 0.
        /// </summary>
        private int channel_for_filename(string full_filename)
        {
            //
            // the channel is identified by the name of the son file.

            if (full_filename.Contains("B001"))
                return (int)eSonarChannel.DownScan2PortDownscan;
            if (full_filename.Contains("B000"))
                return (int)eSonarChannel.DownScan2StarboardDownscan;
            if (full_filename.Contains("B002"))
                return (int)eSonarChannel.DownScan3Downscan;
            if (full_filename.Contains("B003"))
                return (int)eSonarChannel.DownScan1Downscan;
            if (full_filename.Contains("B004"))
                return (int)eSonarChannel.DownScan4Downscan;

            return 0;
        }

        /// <summary>
        /// Depth is taken as zero, so the pressure terms add only the constant 0.0163. Salt water
        /// uses salinity 35 and fresh water 0; at 20 °C fresh water gives about 1434 m/s.
        /// </summary>
        public static double calculate_speed_of_sound(double temperature, eWaterType water_type)
        {
            //
            // calculate the speed of sound in metres per second from the settings.

            var salinity = water_type == eWaterType.Salt ? 35 : 0;

            //
            // https://www.mathworks.com/help/phased/ug/change-speed-within-water-from-temperature-and-salinity.html
            // C = 1448.96+4.591*T -0.05304*T.^2 + 2.374*10^-4*T.^3+1.340*(S-35)+1.630*10^-2*P+1.675*10^-7*P^2-1.025*10^-2*T*(S -35)-7.139*10^-13*T*P^3
            return 1448.96 + 4.591 * temperature - 0.05304 * temperature * temperature +
                   0.0002374 * Math.Pow(temperature, 3) + 1.34 * (salinity - 35) + 0.0163 -
                   0.01025 * temperature * (salinity - 35);
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            using (var _reader = new BinaryReader(new FileStream(_full_filename, FileMode.Open, FileAccess.Read,
                FileShare.Read)))
            {
                var ping_reader = new HbPingReader(this);

                while (_reader.BaseStream.Position < _reader.BaseStream.Length)
                {
                    // Here progress is set before the ping is read, so it lags one ping behind the
                    // other readers and never quite reaches 100.
                    Progress = (double)(100L * _reader.BaseStream.Position) / _reader.BaseStream.Length;

                    var p = ping_reader.read_ping(_reader);
                    if (p != null)
                        yield return p;
                }
            }
        }
    }
}
