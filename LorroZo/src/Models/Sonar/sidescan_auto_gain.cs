/*
 * Builds a table of gain factors by raw sample value and by distance across a sidescan swath,
 * interpolating between per-distance sample_bin objects. Row depth_ix of the table stands for
 * distance depth_ix * depth_multiplier, so its 50 rows span the full width_bins * width_bin_size.
 * A ready table can be passed in instead.
 */
using System;

namespace LorroZo.Models.Sonar
{
    public class sidescan_auto_gain
    {
        public const int width_cell_size = 1;
        public const int reference_bin = 4;
        /// <summary>
        /// Also the number of rows in the lookup table.
        /// </summary>
        public const int lookup_depth_width = 50;   // meters
        public const int signal_lookup_divisor = 1;

        public readonly float depth_multiplier;
        public float[,] normalized_value_lookup_table;

        public sidescan_auto_gain(int num_bands_, int width_bins_, int width_bin_size_, sample_bin[] sample_bins)
        {
            num_bands = num_bands_;
            width_bins = width_bins_;
            width_bin_size = width_bin_size_;

            // Example: 20 bins of 5 give a multiplier of 2, so row 10 is distance 20.
            depth_multiplier = ((float)width_bins * width_bin_size) / lookup_depth_width;

            // An exception while building is dropped; the table, allocated at the start of
            // set_sample_bins, then keeps only the entries written before it.
            try
            {
                set_sample_bins(sample_bins);
            }
            catch (Exception)
            {
            }
        }

        public sidescan_auto_gain(int num_bands_, int width_bins_, int width_bin_size_, float[,] lookUpTable)
        {
            num_bands = num_bands_;
            width_bins = width_bins_;
            width_bin_size = width_bin_size_;

            depth_multiplier = ((float)width_bins * width_bin_size) / lookup_depth_width;
            normalized_value_lookup_table = lookUpTable;
        }

        public int num_bands { private set; get; }
        public int width_bins { private set; get; }
        public int width_bin_size { private set; get; }

        void set_sample_bins(sample_bin[] sample_bins)
        {
            normalized_value_lookup_table = new float[lookup_depth_width, 256];
            for (var depth_ix = 0; depth_ix < lookup_depth_width; depth_ix++)
            {
                for (var raw_value = 0; raw_value < 256; raw_value++)
                {
                    normalized_value_lookup_table[depth_ix, raw_value] = normalized_value(sample_bins, (byte)raw_value, depth_ix * depth_multiplier);
                }
            }
        }

        protected int bin_index_for_depth(double depth)
        {
            // Truncates depth / width_bin_size and clamps it to a valid bin, so distances past the
            // swath use the last bin.
            return (int)Math.Max(0, Math.Min(width_bins - 1, depth / width_bin_size));
        }

        public float normalized_value(sample_bin[] sample_bins, byte raw_value, double depth)
        {
            // f comes from the unclamped ratio: with 20 bins of 5, distance 22 gives r = 4.4, so
            // bin 4 weighs 0.6 and bin 5 weighs 0.4.
            var r = (float)depth / width_bin_size;
            var f = r - (int)r;
            var index = bin_index_for_depth(depth);

            // upcoming bin, but clamp it
            var j = Math.Min(width_bins - 1, index + 1);

            var normalized_0 = sample_bins[index].get_normalized_value(raw_value);
            var normalized_1 = sample_bins[j].get_normalized_value(raw_value);

            var normalized_value = normalized_0 * (1 - f) + normalized_1 * f;

            // When the next bin has no normalized bands its value would be 1.0, so only the
            // current bin's value is used.
            if (sample_bins[j].band_normalized_values == null)
                return normalized_0;

            return normalized_value;
        }
    }
}
