/*
 * Folds a sequence of sonar index entries into overall time and range bounds in one pass at
 * construction; the time and range spans are then computed on demand from those bounds. For
 * example, entries 0–500 ms with limits 1.0/10.0 and 400–900 ms with limits 2.0/12.0 give min_time
 * 0, max_time 900, time_range 900 and limits_range 11.0.
 */
using System.Collections.Generic;
using LorroZo.FileHandling.NativeImporters;

namespace LorroZo.Models.TrackUtils
{
    public class sonar_index_info
    {
        private int _min_time;
        private int _max_time;
        private double _min_range;
        private double _max_range;

        // Constructor comes after field declarations
        public sonar_index_info(IEnumerable<SonarDBSegmentInfo> index_entries)
        {
            process_index(index_entries);
        }

        // Regular properties
        public int min_time => _min_time;
        public int max_time => _max_time;

        // Calculated property
        public int time_range => max_time - min_time;

        // More properties
        public double min_range => _min_range;
        public double max_range => _max_range;

        // Another calculated property
        public double limits_range => max_range - min_range;

        // Private methods
        private void process_index(IEnumerable<SonarDBSegmentInfo> entries)
        {
            // Each bound starts at the opposite extreme so the first entry replaces it; with no
            // entries all four keep these values.
            _min_time = int.MaxValue;
            _max_time = int.MinValue;
            _min_range = double.MaxValue;
            _max_range = double.MinValue;

            foreach (var entry in entries)
            {
                _min_time = System.Math.Min(min_time, entry.StartTimeMs);
                _max_time = System.Math.Max(max_time, entry.EndTimeMs);

                // The smallest UpperLimit sets the range minimum and the largest LowerLimit sets
                // the maximum.
                _min_range = System.Math.Min(min_range, entry.UpperLimit);
                _max_range = System.Math.Max(max_range, entry.LowerLimit);
            }
        }
    }
}
