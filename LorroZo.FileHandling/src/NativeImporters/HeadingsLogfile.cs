/*
 * Reads a space-separated text log of timed positions and headings into a list with one entry per
 * line that parses. The constructor does the whole read; if the file is missing, entries stays
 * empty. Latitude and longitude pass through DDMMdddddd, which turns degrees-and-minutes numbers
 * into decimal degrees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace LorroZo.FileHandling.NativeImporters
{
    internal class heading_logfile_entry
    {
        internal int sync_time_ms { get; set; }
        internal double latitude  { get; set; }
        internal double longitude { get; set; }
        internal float heading    { get; set; }
        internal float course_over_ground { get; set; }
        internal float speed_over_ground  { get; set; }
    }

    internal class headings_logfile
    {
        internal List<heading_logfile_entry> entries {get; private set;}
        internal headings_logfile(string full_filename)
        {
            entries = new List<heading_logfile_entry>();
            
            if (File.Exists(full_filename))
                read_logfile(full_filename);
        }

        private void read_logfile(string full_filename)
        {
            using (var file_reader = new StreamReader(full_filename))
            {
                string line;
                while ((line = file_reader.ReadLine()) != null)
                {
                    try {
                        // Splitting on single spaces keeps empty fields where spaces repeat, and
                        // those shift the column indices below; field 1 is never read. A line that
                        // is too short or has a field that will not parse throws, and the empty
                        // catch drops that line.
                        var parsed_fields = line.Trim().Split(' ');
                        // sync_time_ms scales the first field by 10000 and truncates, so "1.5"
                        // gives 15000.
                        entries.Add(new heading_logfile_entry
                        {
                            sync_time_ms = (int)(float.Parse(parsed_fields[0], CultureInfo.InvariantCulture) * 10000),
                            latitude     = DDMMdddddd(parsed_fields[2]),
                            longitude    = DDMMdddddd(parsed_fields[3]),
                            heading      = float.Parse(parsed_fields[4], CultureInfo.InvariantCulture),
                            course_over_ground = float.Parse(parsed_fields[5], CultureInfo.InvariantCulture),
                            speed_over_ground  = float.Parse(parsed_fields[6], CultureInfo.InvariantCulture)
                        });

                    }
                    catch (Exception) { }
                }
            }
        }

        private static double DDMMdddddd(string field)
        {
           // The integer part holds degrees times 100 plus whole minutes, and the fraction holds
           // fractional minutes. "5130.5" gives 51 + 30.5/60 = 51.50833. Both parts keep the sign,
           // so "-5130.5" gives -51.50833.
           var raw_coord = double.Parse(field, CultureInfo.InvariantCulture);
           var whole_degrees = (int)raw_coord / 100;
           var minutes = ((int)raw_coord % 100) + (raw_coord - (int)raw_coord);
           minutes /= 60;

           return whole_degrees + minutes;
        }
    }
}
