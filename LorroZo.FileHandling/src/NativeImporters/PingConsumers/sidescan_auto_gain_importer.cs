/*
 * Base of the auto-gain collectors. A subclass's process_ping calls add_sample, which counts each
 * sample value in a histogram indexed by one-metre distance cell and byte value, and records the
 * farthest cell reached in width_bins. Completed turns each cell into a sample_bin and normalizes
 * every bin's bands against cell 4's band averages. create_sidescan_auto_gain hands over those
 * bins, so it must come after Completed, or sample_bins is still null.
 */
using System;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public abstract class sidescan_auto_gain_importer : IPingConsumer
    {
        /// <summary>
        /// With the one-metre cells used by bin_index_for_depth, 100 metres gives the 100 cells
        /// that max_width_in_cells is set to.
        /// </summary>
        protected const int max_width_metres = 100;
        
        public int[,] ReturnsByDistance;
        
        public int max_width_in_cells;

        protected sidescan_auto_gain_importer(int num_bands_)
        {
            num_bands = num_bands_;
            max_width_in_cells = max_width_metres;
            width_bins = 0;
            // The second dimension of 256 covers every byte value, so the cast in add_sample
            // always lands in range.
            ReturnsByDistance = new int[max_width_in_cells, 256];
        }

        public sample_bin[] sample_bins { get; private set; }
        public int num_bands { get; private set; }
        public int width_bins { get; protected set; }

        public void Completed()
        {
            create_sample_bins(ReturnsByDistance);
        }

        protected void create_sample_bins(int[,] returns_by_distance)
        {
            sample_bins = new sample_bin[max_width_in_cells];
            for (int i = 0; i < max_width_in_cells; i++)
            {
                // Each bin is built from its own row of the histogram, selected by i.
                sample_bins[i] = new sample_bin(num_bands, returns_by_distance, i);
            }
            
            foreach(var sample in sample_bins) 
                sample.create_normalized_bands(sample_bins[4].band_average_values);
        }

        public abstract void process_ping(PingData ping);

        protected int bin_index_for_depth(double depth)
        {
            // Casting truncates toward zero and the value is clamped to the cell range. For
            // example, 37.8 gives cell 37, 150 gives 99 and -2 gives 0.
            return (int) Math.Max(0, Math.Min(max_width_in_cells - 1, depth / 1.0));
        }

        protected void add_sample(int[,] returns_by_distance, byte sample, double adjusted_depth)
        {
            var index = bin_index_for_depth(adjusted_depth);
            // width_bins holds the highest cell index reached, not a count: samples reaching cell
            // 99 leave it at 99.
            width_bins = Math.Max(index, width_bins);
            returns_by_distance[index, (int)sample]++;
        }

        public sidescan_auto_gain create_sidescan_auto_gain()
        {
            return new sidescan_auto_gain(num_bands , width_bins, 1, sample_bins);
        }
    }

}
