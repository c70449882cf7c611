/*
 * Ping data for the Lowrance-style readers. It converts between depth and sample index with a
 * factor of metres per sample, which is computed from the limits and byte count when
 * is_initialized is set. For hd_active_sonar it adds an offset of 0.6 samples.
 */
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class LowrancePingData : PingData
    {
        private readonly double depth_factor = 1.0;
        private readonly double depth_offset;
        private double indexToDepthFactor;

        public LowrancePingData(eSonarType channel_)
        {
            channel = channel_;
                if (channel == eSonarType.hd_active_sonar)
                    depth_offset = 0.6;
        }

        /// <summary>
        /// The setter ignores its value and computes the factor from the current limits and bytes,
        /// so readers set it last in their object initializers. For example, upper 0, lower 30 and
        /// 1500 bytes give 0.02 m per sample. A ping_length of 0 gives a factor of 1.
        /// </summary>
        public bool is_initialized { set { if(ping_length == 0) indexToDepthFactor = 1; else indexToDepthFactor = (lower_limit - upper_limit) / (ping_bytes.Length * depth_factor); } }
        
        public override double upper_limit { get;set; }

        public override double lower_limit { get; set; }

        public override int index_for_depth_m(double depth)
        {
            // Truncates toward zero. For example, with the factor of 0.02, depth 10 gives 500, or
            // 500.6 truncated to 500 on hd_active_sonar.
            return (int) ((depth - upper_limit)/indexToDepthFactor + depth_offset);
        }

        public override double depth_m_for_index(int index)
        {
            // upper_limit is not added, so the result is a distance from index zero; the auto-gain
            // collectors pass index differences to get distance past the bottom.
            return index*indexToDepthFactor;
        }
    }

}
