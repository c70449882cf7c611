/*
 * Turns a 256-value histogram of raw sonar samples into per-band average levels, then into a
 * lookup that places any raw byte at a fractional band position. The histogram constructor splits
 * the counts into bands of about equal size, taking from the lowest raw values upward. Both
 * constructors end by building the lookup from those averages. create_normalized_bands must run
 * before get_normalized_value returns anything but 1.0: it divides each band average by a
 * reference's, and get_normalized_value blends the two bands around the raw byte's position.
 */
using System;

namespace LorroZo.Models.Sonar
{
    public class sample_bin
    {
        readonly int _num_bands;

        internal sample_bin(int num_bands, float[] average_values)
        {
            _num_bands = num_bands;
            band_average_values = average_values;
            fill_lookups();
        }

        /// <summary>
        /// Consumes row ix of samples: the counts each band takes are subtracted, so the caller's
        /// array is changed. With a zero total, band_average_values stays null and no lookup is
        /// built.
        /// </summary>
        public sample_bin(int num_bands, int[,] samples, int ix)
        {
            _num_bands = num_bands;

            int i, j;

            var total = 0;
            for (var k = 0; k < 256; k++)
            {
                total += samples[ix, k];
            }

            if (total > 0)
            {
                // Example with 2 bands, 3 samples at raw 10 and 3 at raw 20: total 6, target 4;
                // band 0 takes 3 at 10 and 1 at 20 for an average of 12.5, and band 1 takes the
                // remaining 2 at 20 for an average of 20.
                var target_per_band = 1 + total / num_bands;

                band_average_values = new float[num_bands];
                for (i = 0; i < num_bands; i++)
                {
                    var accumulate = 0;
                    var n = 0;

                    for (j = 0; j < 256; j++)
                    {
                        var take = Math.Min(samples[ix, j], target_per_band - n);
                        n += take;

                        accumulate += j * take;

                        // subtract from what we have left to use
                        samples[ix, j] = samples[ix, j] - take;

                        if (n >= target_per_band)
                            break;
                    }

                    if (n > 0)
                    {
                        // A band that got no samples keeps average 0; a filled band's average is
                        // at least 0.1.
                        band_average_values[i] = Math.Max(0.1F, accumulate / (float)n);
                    }
                }

                fill_lookups();
            }
        }

        public float[] band_normalized_values { private set; get; }

        public float[] band_average_values { private set; get; }

        float[] raw_value_to_band_map;

        /// <summary>
        /// For raw value i, j is the first band whose average exceeds i, and i is at least the
        /// previous band's average, so the denominator is positive and r lies in [0, 1). Values
        /// below the first average stay at 0, and values at or above the last average map to the
        /// top band. With averages 12.5 and 20, raw 15 maps to 0.33.
        /// </summary>
        void fill_lookups()
        {
            raw_value_to_band_map = new float[256];
            for (var i = 0; i < 256; i++)
            {
                var j = 0;
                for (; j < _num_bands; j++)
                {
                    if (i < band_average_values[j])
                        break;
                }
                if (j >= _num_bands)
                {
                    raw_value_to_band_map[i] = _num_bands - 1;
                }
                else if (j != 0)
                {
                    var r = (i - band_average_values[j - 1]) / (band_average_values[j] - band_average_values[j - 1]);
                    raw_value_to_band_map[i] = Math.Max(0, Math.Min(_num_bands - 1, j - 1 + r));
                }
            }
        }

        /// <summary>
        /// reference_values needs at least _num_bands entries; if either array is null,
        /// band_normalized_values is left as it was.
        /// </summary>
        public void create_normalized_bands(float[] reference_values)
        {
            if (reference_values != null && band_average_values != null)
            {
                band_normalized_values = new float[_num_bands];

                for (var j = 0; j < _num_bands; j++)
                {
                    // create normalization for each band based on reference value for that band
                    band_normalized_values[j] = band_average_values[j] / reference_values[j];
                }
            }
        }

        public float get_normalized_value(byte raw_value)
        {
            if (band_normalized_values == null)
            {
                return 1.0f;
            }

            // A position of 0.33 gives 0.67 of band 0's normalized value plus 0.33 of band 1's;
            // the top band blends with itself.
            var r = raw_value_to_band_map[raw_value];
            var f = r - (int)r;
            var index = (int)r;
            var j = Math.Min(_num_bands - 1, index + 1);
            var value_0 = band_normalized_values[index];
            var value_1 = band_normalized_values[j];
            var normalized_value = value_0 * (1 - f) + value_1 * f;
            return normalized_value;
        }
    }
}
