/*
 * Auto-gain sample collector for one-sided sidescan pings. For each ping whose bottom depth lies
 * in (0, 1000] metres, it skips the samples before the bottom index and files every later sample
 * in the shared histogram by its distance past the bottom.
 */
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public class hb_auto_gain_importer : sidescan_auto_gain_importer
    {
        /// <summary>
        /// Samples are bytes and are never negative, so a threshold of -1 lets every sample
        /// through, zeros included.
        /// </summary>
        private const int threshold = -1;

        public hb_auto_gain_importer(int num_bands) : base(num_bands)
        {
        }

        public override void process_ping(PingData ping)
        {
            if (ping.depth_m <= 0 || ping.depth_m > 1000)
                return;

            var offset = ping.index_for_depth_m(ping.depth_m);

            for (var i = offset; i < ping.ping_length; i++)
            {
                if (ping.ping_bytes[i] > threshold)
                    add_sample(ReturnsByDistance, ping.ping_bytes[i], ping.depth_m_for_index(i - offset));
            }
        }

    }
}
