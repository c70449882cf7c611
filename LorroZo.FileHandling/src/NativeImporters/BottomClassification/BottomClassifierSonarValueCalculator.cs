/*
 * Turns the samples of each sonar ping into three hardness figures and averages them per track
 * point. calculate_hardness_values takes a background level from the water column between half and
 * nine-tenths of the depth. It then measures echo strength above that level over ranges found from
 * slant depths. add_ping feeds E1, E2 and peak_sv into the Sandy, Rocky and Composite averagers,
 * and set_track_point_hardness_values reads those out and starts the next track point. The mean
 * helpers return -1 or 0 when they hold no samples.
 */
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;
using System;
using System.Collections.Generic;

/* based on seafloor type discrimination on the basis of sonar echo amplitude histograms,
   due to our sensor set having no roughness feature
*/
namespace LorroZo.FileHandling.NativeImporters.BottomClassification
{
    /// <summary>
    /// Keeps a running sum and count. The value -1 is both a sample it skips and the mean it
    /// reports when empty, which matches hardness_calculator.NO_VALUE.
    /// </summary>
    public class simple_mean
    {
        public double value = 0;
        public int num_samples = 0;

        public double mean
        {
            get
            {
                if (num_samples == 0)
                    return -1;
                return value / (double)num_samples;
            }
        }

        public void add_sample(double sample)
        {
            if (sample != -1)
            {
                this.value += sample;
                ++num_samples;
            }
        }

        public void reset()
        {
            this.value = 0;
            num_samples = 0;
        }
    }

    /// <summary>
    /// Keeps only positive samples and returns the element at index Count / 2 after sorting, so 1,
    /// 2, 3, 4 give 3. With no samples it returns 0.
    /// </summary>
    public class average_median
    {
        private List<double> samples = new List<double>();
        public void add_sample(double value)
        {
            if (value > 0)
                samples.Add(value);
        }

        public double median()
        {
            samples.Sort();
            if (samples.Count > 0)
                return samples[samples.Count / 2];
            return 0;
        }
    }

    /// <summary>
    /// Averages the positive samples between two fractional ranks, with the indices truncated. With
    /// 10 samples and 0.7/0.9 it averages sorted samples 7 and 8, with 4 samples it averages only
    /// sample 2, and with 3 or fewer it returns -1.
    /// </summary>
    public class nth_percent_mean
    {
        private List<double> samples = new List<double>();
        public void add_sample(double value)
        {
            if (value > 0)
                samples.Add(value);
        }

        public double get_nth_percentile_mean(double percentile_low, double percentile_high)
        {
            samples.Sort();
            int low = (int)(percentile_low * samples.Count);
            int high = (int)(percentile_high * samples.Count);
            simple_mean s = new simple_mean();
            for (int i = low; i < Math.Min(samples.Count, high); ++i)
                s.add_sample(samples[i]);
            return s.mean;
        }
    }

    /// <summary>
    /// Holds two windows and adds samples to the current one. next_track_point flips to the other
    /// window and clears it, so get_average covers the current and the previous track point.
    /// Example: window means of 10 then 20 give 15, and after the next flip the result is 20 until
    /// new samples arrive. With both windows empty the result is -1.
    /// </summary>
    public class hardness_averager
    {
        simple_mean[] averages;
        int average_window;

        public hardness_averager()
        {
            averages = new simple_mean[2];
            averages[0] = new simple_mean();
            averages[1] = new simple_mean();
            average_window = 0;
        }

        public void add_sample(double sample)
        {
            averages[average_window].add_sample(sample);
        }

        public double get_average()
        {
            double avg1 = averages[0].mean;
            double avg2 = averages[1].mean;

            if (avg1 != -1 && avg2 != -1)
                return (avg1 + avg2) / 2.0;

            if (avg1 != -1)
                return avg1;

            return avg2;
        }

        public void next_track_point()
        {
            if (average_window == 0)
                average_window = 1;
            else
                average_window = 0;
            averages[average_window].reset();
        }

        public double get_average_and_next_track_point()
        {
            double avg = get_average();
            next_track_point();
            return avg;
        }
    }

    public class hardness_calculator
    {
        /// <summary>
        /// Returned for E1 or E2 when the needed range runs past the end of the ping. simple_mean
        /// skips -1, so these pings do not drag the averages down.
        /// </summary>
        public const int NO_VALUE = -1;
        private const double one_over_cos_20 = 1.064;
        private const double one_over_cos_30 = 1.154;


        private hardness_averager[] averagers;

        /// <summary>
        /// Creates one averager per eBottomType member, indexed by the enum cast to int. The int
        /// values of the members used must therefore be below the member count.
        /// </summary>
        public hardness_calculator()
        {
            averagers = new hardness_averager[Enum
                .GetValues(typeof(eBottomType)).Length];

            for (var i = 0; i < averagers.Length; i++) 
                averagers[i] = new hardness_averager();
        }

        /// <summary>
        /// Returns the sample unchanged, so every figure is computed from the raw ping values.
        /// </summary>
        static double adjust_sample(double sample)
        {
            return sample;
        }

        public static List<eBottomType> imported_hardness_types
        {
            get
            {
                return new List<eBottomType>
                {
                    eBottomType.Sandy,
                    eBottomType.Rocky,
                    eBottomType.Composite
                };
            }
        }

        /// <summary>
        /// Example at 10 m depth: the 20° range ends at 10.64 m, the 30° range at 12.04 m and the
        /// second 30° range at 22.04 m. index_at_2x_depth doubles the vertical index instead of
        /// converting 20 m.
        /// </summary>
        public void calculate_hardness_values(PingData ping, out double peak_sv, out double e1, out double e2)
        {
            /* using some syntax I am not 100% sure of so doing some simple math
             * there should be no side effects from these being interpreted as integer 
            */
            var index_at_3_degrees = ping.index_for_depth_m(ping.depth_m); //~acos(3.0)
            var index_at_20_degrees = ping.index_for_depth_m(ping.depth_m * one_over_cos_20); //~acos(20.0)
            var index_at_30_degrees = ping.index_for_depth_m(ping.depth_m * one_over_cos_30 + 0.5); //~acos(30.0) + 0.5m 
            var index_at_2x_depth = 2 * index_at_3_degrees;
            var index_at_1_1_30_degrees =
                ping.index_for_depth_m(ping.depth_m + (ping.depth_m * one_over_cos_30 + 0.5));


            var up_index = Math.Max(0, Math.Min(ping.ping_bytes.Length, ping.index_for_depth_m(0.5 * ping.depth_m))); //0.5 times depth
            var bottom_index = Math.Max(0, Math.Min(ping.ping_bytes.Length, ping.index_for_depth_m(0.9 * ping.depth_m)));

            var averages = new simple_mean[10];
            for (var i = 0; i < 10; ++i)
                averages[i] = new simple_mean();

            // Adding 1 keeps (i - up_index) / window_size at 9 or below. Example: up_index 100 and
            // bottom_index 200 give a size of 11, which maps offsets 0 to 99 onto windows 0 to 9.
            // With bottom_index 150 the size is 6, and window 9 stays empty at -1.
            var window_size = 1 + (bottom_index - up_index) / 10;

            for (var i = up_index; i < bottom_index; ++i)
            {
                var index = (i - up_index) / window_size;
                averages[index].add_sample(adjust_sample(ping.ping_bytes[i]));
            }

            var running_median_avg = new average_median();
            var sorted_averages = new List<double>();
            for (var i = 0; i < 10; ++i)
            {
                /* add both to median average for reporting, and to our sorted_averages list
                 * we will ue this to find the median for the calculation SVm */
                running_median_avg.add_sample(averages[i].mean);
                sorted_averages.Add(averages[i].mean);
            }

            sorted_averages.Sort();
            // svm is the second-smallest window mean, with an empty window counting as -1. It is
            // the background subtracted in E1 and E2 and the floor for the peak_sv samples.
            var svm = sorted_averages[1];

            /* calculate E1 between the 20 and 30 degree returns */
            if (index_at_30_degrees < ping.ping_bytes.Length)
            {
                var average_minus_svm = new simple_mean();
                for (var i = Math.Max(0, index_at_20_degrees);
                     i <= index_at_30_degrees;
                     ++i)
                {
                    if (i >= 0 && i < ping.ping_bytes.Length)
                    {
                        var adjustedValue = adjust_sample(ping.ping_bytes[i]);
                        // A sample below svm counts as 0; it is not skipped.
                        average_minus_svm.add_sample(Math.Max(0, adjustedValue - svm));
                    }
                }

                e1 = average_minus_svm.mean;
            }
            else
            {
                e1 = NO_VALUE;
            }

            /* calculate V1 - nth percent mean in direct beam lobe between the sea-bottom
               and 2X depth - we use the filter on all samples above svm already established */
            var v1_mean = new nth_percent_mean();
            // The end is exclusive and capped at the last index, so the buffer's last byte is
            // never read.
            for (var i = Math.Max(0, index_at_3_degrees);
                 i < Math.Min(index_at_30_degrees, ping.ping_bytes.Length - 1);
                 ++i)
            {
                var sampleValue = adjust_sample(ping.ping_bytes[i]);
                if (sampleValue >= svm)
                    v1_mean.add_sample(sampleValue);
            }

            /* we get mean of the 70-90 percentile*/
            peak_sv = v1_mean.get_nth_percentile_mean(0.7, 0.9);

            /* calculate E2 between twice the depth and the second 30 degree return */
            if (index_at_1_1_30_degrees < ping.ping_bytes.Length)
            {
                var average_minus_svm = new simple_mean();
                // The branch has already checked the end index against the buffer, and the start
                // is clamped to 0. If the start lies past the end, the loop is empty and e2 is -1.
                for (var i = Math.Max(0, index_at_2x_depth); i <= index_at_1_1_30_degrees; ++i)
                {
                    var adjustedSample = adjust_sample(ping.ping_bytes[i]);
                    average_minus_svm.add_sample(Math.Max(0, adjustedSample - svm));
                }

                e2 = average_minus_svm.mean;
            }
            else
            {
                e2 = NO_VALUE;
            }
        }

        public void add_ping(PingData ping)
        {
            calculate_hardness_values(ping, out var V1, out var E1, out var E2);
            /* these averagers "bin" into two track point averages per track point */
            averagers[(int)eBottomType.Sandy].add_sample(E1);
            averagers[(int)eBottomType.Rocky].add_sample(E2);
            averagers[(int)eBottomType.Composite].add_sample(V1);
        }

        /// <summary>
        /// Call this once per track point, after its pings have been added. Each value covers this
        /// point and the previous one.
        /// </summary>
        public void set_track_point_hardness_values(HardnessValues tp)
        {
            tp.SetBottomHardnessValue(eBottomType.Sandy, (float)averagers[(int)eBottomType.Sandy].get_average_and_next_track_point());
            tp.SetBottomHardnessValue(eBottomType.Rocky, (float)averagers[(int)eBottomType.Rocky].get_average_and_next_track_point());
            tp.SetBottomHardnessValue(eBottomType.Composite, (float)averagers[(int)eBottomType.Composite].get_average_and_next_track_point());
        }
    }
}
