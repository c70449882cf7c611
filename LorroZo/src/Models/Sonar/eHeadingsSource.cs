namespace LorroZo.Models.Sonar
{
    public enum eHeadingsSource
    {
        /// <summary>
        /// Values follow declaration order, with None as the default 0.
        /// </summary>
        None, Heading, Altitude, LogFile,
        // Names the import options use: headings from a heading log, or from a pitch/roll/yaw (attitude) log.
        HeadingLogFile = Heading, PitchRollYawLogFile = Altitude
    }
}
