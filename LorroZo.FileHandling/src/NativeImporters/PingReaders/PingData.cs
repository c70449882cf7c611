/*
 * Base record for one sonar ping, filled in by the readers and passed to ping consumers. It
 * carries position, heading, depth, time, the raw sample bytes with their length and the depth
 * limits they span. Each subclass must supply the conversion between a depth in metres and a
 * sample index. frequency starts at -1 until a reader sets it.
 */
using LorroZo.Core;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public abstract class PingData
    {
        public abstract int index_for_depth_m(double depth);
        public abstract double depth_m_for_index(int index);

        protected PingData()
        {
            frequency = -1;
        }

        public int time_ms { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }

        public double heading { get; set; }

        public double depth_m { get; set; }

        public double temperature { get; set; }

        public byte[] ping_bytes { get; set; }

        public long file_index { get; set; }

        public int ping_length { get; set; }

        public int header_length { get; set; }

        public virtual double upper_limit { get; set; }

        public virtual double lower_limit { get; set; }

        public eSonarType channel { get; set; }

        public bool has_valid_sonar { get; set; }

        public bool has_valid_position { get; set; }

        public double speed_knots { get; set; }

        public int frequency { get; set; }
    }
}
