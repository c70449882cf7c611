namespace LorroZo.Models.Sonar.Metrics
{
    /// <summary>
    /// Heading and course over ground can differ for the same time, so both are given; times are
    /// whole milliseconds, and an int caps a track near 24.8 days.
    /// </summary>
    public interface ITrackMetricsHeadingsProvider
    {
        /// <summary>
        /// Gives the heading of a sonar at a particular timestamp
        /// </summary>
        /// <param name="timeMs">Time in milliseconds</param>
        /// <returns>heading in degrees</returns>
        double HeadingAtTime(int timeMs);

        /// <summary>
        /// Gives the COG of a sonar at a particular timestamp
        /// </summary>
        /// <param name="timeMs">Time in milliseconds</param>
        /// <returns>heading in degrees</returns>
        double CogAtTime(int timeMs);
    }
}
