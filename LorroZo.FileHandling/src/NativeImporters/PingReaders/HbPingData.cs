/*
 * Ping data whose sample index maps linearly to depth through a factor derived from speed of
 * sound; the upper limit is fixed at 0.
 */
namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class HbPingData : PingData
    {
        public bool is_initialized
        {
            // Setting any value recomputes the factor and lower limit, so speed_of_sound and
            // ping_length must be assigned first.
            set
            {
                indexToDepthFactor = speed_of_sound / 76923.0;
                lowerLimit = ping_length * indexToDepthFactor;
            }
        }

        public double speed_of_sound { get; set; }
        public override double upper_limit { get => 0; set { } }

        private double lowerLimit;
        public override double lower_limit { get => lowerLimit; set { } }

        double indexToDepthFactor;
        public override int index_for_depth_m(double depth) => (int) (depth / indexToDepthFactor);
        public override double depth_m_for_index(int index) => index * indexToDepthFactor;
    }
}
