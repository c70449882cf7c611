namespace LorroZo.Models.Sonar
{
    public enum eHeadingsSource
    {
        /// <summary>
        /// Values follow declaration order, with None as the default 0.
        /// </summary>
        None, Heading, Altitude, LogFile
    }
}
