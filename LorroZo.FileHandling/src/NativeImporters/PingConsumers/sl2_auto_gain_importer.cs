/*
 * Auto-gain collector for hd_active_sonar pings whose bytes hold two sides back to back, with the
 * centre at ping_length / 2. Each side is walked outward from the bottom index, skipping the water
 * column, and both sides feed the same histogram by distance past the bottom.
 */
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public class sl2_auto_gain_importer : sidescan_auto_gain_importer
    {
        private const int threshold = 0;

        public sl2_auto_gain_importer(int num_bands) : base(num_bands)
        {
        }

        public override void process_ping(PingData ping)
        {
            if (ping.channel != eSonarType.hd_active_sonar
                || ping.depth_m <= 0 || ping.depth_m > 1000)
                return;
            var offset = ping.index_for_depth_m(ping.depth_m);

            // For example, with ping_length 2000 and a bottom index of 300, the port side runs
            // from 700 down to 0 and the starboard side from 1300 up to 1999, and both 700 and
            // 1300 count as distance index 0. If the bottom index exceeds half the length, idx is
            // negative and this loop does not run.
            var idx = ping.ping_length / 2 - offset;
            for (var i = idx; i >= 0; i--)
            {
                // Zero samples are skipped on both sides.
                if (i < ping.ping_length && ping.ping_bytes[i] > 0)
                   add_sample(ReturnsByDistance, ping.ping_bytes[i], ping.depth_m_for_index(ping.ping_length / 2 - offset - i));
            }
            for (var i = ping.ping_length / 2 + offset; i < ping.ping_length; i++)
            {
                if (i < ping.ping_length && ping.ping_bytes[i] > 0)
                    add_sample(ReturnsByDistance, ping.ping_bytes[i], ping.depth_m_for_index(i - (ping.ping_length / 2 + offset)));
            }
        }
    }
}
