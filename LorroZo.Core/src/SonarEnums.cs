namespace LorroZo.Core
{
    /// <summary>
    /// Display channel of a sonar log. The names are stored in the .idx (ToString / Enum.Parse), so
    /// every alias carries the value of the channel it stands for and parses back to it.
    /// </summary>
    public enum eSonarChannel
    {
        Primary = 0,
        Secondary = 1,
        Downscan = 2,
        SidescanLeft = 3,
        SidescanRight = 4,
        Mosaic = 5,
        DownScan1Downscan = 6,
        DownScan2PortDownscan = 7,
        DownScan2StarboardDownscan = 8,
        DownScan3Downscan = 9,
        DownScan4Downscan = 10,

        // Port side scan.
        Port = SidescanLeft, PORT = SidescanLeft, DownScan2PortUpscan = SidescanLeft, TrackPortLowQuality = SidescanLeft,
        sidescan_port = SidescanLeft, sidescanportsoft = SidescanLeft, LowSS = SidescanLeft,
        // Starboard side scan.
        Starboard = SidescanRight, STARBOARD = SidescanRight, DownScan2StarboardUpscan = SidescanRight, TrackStbdLowQuality = SidescanRight,
        sidescan_starboard = SidescanRight, sidescanstarboardsoft = SidescanRight, Sonar1 = SidescanRight,
        // Both sides in one image.
        Sidescan = Mosaic, PHOTOSWEEP = Mosaic, SidescanSilver = Mosaic, TrackConcentrationLowQuality = Mosaic,
        side_down_imaging = Mosaic, HighSS = Mosaic, SecondaryHigh = Mosaic,
        // Downward looking channels.
        PrimaryHigh = Primary, Primary1 = Primary, left = Primary, echobottomdownlow = Primary,
        PrimaryLow = Secondary, Primary2 = Secondary, right = Secondary, echogoodstuffdownhigh = Secondary,
        SecondaryLow = Downscan, HighDS = Downscan, unknown = Downscan, echowatercolumndownmiddle = Downscan,
    }

    /// <summary>
    /// Raw ping channel type. Values 0..5 are the Lowrance channel codes (cast straight from the
    /// file); the Humminbird channel bytes 0..4 mean the same channels.
    /// </summary>
    public enum eSonarType
    {
        Primary = 0,
        Secondary = 1,
        Downscan = 2,
        SidescanLeft = 3,
        SidescanRight = 4,
        SidescanComposite = 5,
        SidescanLeft800 = 6,
        SidescanRight800 = 7,
        SidescanComposite800 = 8,
        sonar_type9 = 9,
        sonar_type10 = 10,
        SideVuLeft = 11,
        SideVuRight = 12,
        lss0 = 13,
        lss1 = 14,
        Composite = 15,
        klein_123 = 16,
        klein_3000 = 17,
        klein_4700 = 18,
        toslon_2k_main = 19,
        toslon_2k_down = 20,
        toslon_360 = 21,
        toslon_360_down = 22,
        idx_sonar = 23,
        slg_sonar = 24,

        hd_active_sonar = SidescanComposite,
        DownScan = Primary, DownLeftScan = Secondary, DownRightScan = Downscan, LowranceDownscan = Downscan,
        LeftScan = SidescanLeft, DownScanPort = SidescanLeft,
        RightScan = SidescanRight, DownScanStarboard = SidescanRight,
    }

    public enum ePortStarboard
    {
        Port = 0,
        Starboard = 1,
    }

    public static class SonarTypeExtensions
    {
        /// <summary>
        /// The channel a ping type is shown and stored under: the keys SonarLog looks for
        /// (Primary, Downscan, SidescanLeft/Right) and the texture channels (Mosaic, Port, Starboard).
        /// </summary>
        public static eSonarChannel display_channel_for_channel(this eSonarType type)
        {
            switch (type)
            {
                case eSonarType.Secondary:
                case eSonarType.toslon_360:
                    return eSonarChannel.Secondary;
                case eSonarType.Downscan:
                case eSonarType.toslon_2k_down:
                case eSonarType.toslon_360_down:
                    return eSonarChannel.Downscan;
                case eSonarType.SidescanLeft:
                case eSonarType.SidescanLeft800:
                case eSonarType.SideVuLeft:
                    return eSonarChannel.Port;
                case eSonarType.SidescanRight:
                case eSonarType.SidescanRight800:
                case eSonarType.SideVuRight:
                    return eSonarChannel.Starboard;
                case eSonarType.SidescanComposite:
                case eSonarType.SidescanComposite800:
                case eSonarType.Composite:
                case eSonarType.sonar_type9:
                case eSonarType.sonar_type10:
                case eSonarType.lss0:
                case eSonarType.lss1:
                case eSonarType.klein_123:
                case eSonarType.klein_3000:
                case eSonarType.klein_4700:
                    return eSonarChannel.Mosaic;
                default:
                    return eSonarChannel.Primary;
            }
        }
    }
}
