/*
 * Lowrance-specific metadata for a waypoint: a GRI value, two TD origin values and a waypoint
 * version, on top of the shared Lowrance asset data. A factory supplies the values used for
 * export.
 */
namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    public class LowranceWaypointSourceInformation : LowranceAssetSourceInformation
    {
        public LowranceWaypointSourceInformation(short usrVersion, LowranceLegacyUid legacyUid, uint uidOrigin, int gri,
            int tdAOrg, int tdBOrg,
            short waypointVersion)
            : base(usrVersion, legacyUid, uidOrigin)
        {
            GRI = gri;
            TdAOrg = tdAOrg;
            TdBOrg = tdBOrg;
            WaypointVersion = waypointVersion;
        }

        public int GRI { get; set; }
        public int TdAOrg { get; set; }
        public int TdBOrg { get; set; }
        public short WaypointVersion { get; set; }

        public static LowranceWaypointSourceInformation CreateDefaultInformationForExport(short usrVersion,
            LowranceLegacyUid uid)
        {
            // The origin is taken from uid.UidUnit. GRI is -1, both TD values are 0, and the
            // waypoint version equals usrVersion.
            return new LowranceWaypointSourceInformation(usrVersion, uid, uid.UidUnit, -1, 0, 0, usrVersion);
        }
    }
}
