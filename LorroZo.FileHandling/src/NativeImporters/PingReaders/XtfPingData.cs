/*
 * Ping data built from XTF values passed to the constructor. It fixes the metres per sample as the
 * range from upper_limit to lower_limit over the byte count, and uses that factor to convert
 * between depth and sample index.
 */
using LorroZo.Core;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class XtfPingData : PingData
    {
        private readonly double _depthOffset;
        private readonly double _indexToDepthFactor;

        public XtfPingData(eSonarType channel, double latitude, double longitude, double heading, float depthMetres, int timeMs, byte[] pingBytes, int pingLength, float speedKnots, float lowerLimit)
        {
            this.channel = channel;
            this.latitude = latitude;
            this.longitude = longitude;
            this.heading = heading;
            depth_m = depthMetres;
            time_ms = timeMs;
            ping_bytes = pingBytes;
            ping_length = pingLength;
            lower_limit = lowerLimit;
            speed_knots = speedKnots;
            has_valid_sonar = true;
            has_valid_position = true;

            if(channel == eSonarType.klein_3000 || channel == eSonarType.klein_123 || channel == eSonarType.klein_4700)
                _depthOffset = 0;

            // upper_limit has not been set here, so it is still 0 and the range is lower_limit.
            // For example, lower 50 with 1000 bytes gives 0.05 m per sample. A ping_length of 0
            // gives 1.
            _indexToDepthFactor = ping_length == 0 ? 1 : (lower_limit - upper_limit) / ping_bytes.Length;

        }

        public override int index_for_depth_m(double depth)
        {
             // Truncates toward zero. With the 0.05 factor, depth 10 gives index 200.
             return (int) (depth/_indexToDepthFactor + _depthOffset);
        }

        public override double depth_m_for_index(int index)
        {
             // This is the inverse of index_for_depth_m: with the 0.05 factor, index 200 gives 10
             // m.
             return index * _indexToDepthFactor;
        }
    }
}
