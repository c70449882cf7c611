/*
 * Maps a sonar channel to its auto-gain collector, each built with 10 bands. hd_active_sonar gets
 * the two-sided SL2 collector, the listed sidescan and Klein channels get the one-sided collector,
 * and any other channel gets null, so callers must check the result for null.
 */
using LorroZo.Core;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public class sidescan_auto_gain_factory
    {
        public static sidescan_auto_gain_importer create_sidescan_auto_gain(eSonarType channel)
        {
            switch (channel)
            {
                
                case eSonarType.hd_active_sonar:
                    return new sl2_auto_gain_importer(10);
                case eSonarType.sonar_type9:
                case eSonarType.sonar_type10:
                case eSonarType.lss0:
                case eSonarType.lss1:
                case eSonarType.klein_123:
                case eSonarType.klein_4700:
                    return new hb_auto_gain_importer(10);
            }
            return null;
        }
    }
}
