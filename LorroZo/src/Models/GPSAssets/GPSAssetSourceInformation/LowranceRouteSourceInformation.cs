namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    /// <summary>
    /// Route details kept from a source file so the route can be written back.
    /// </summary>
    public class LowranceRouteSourceInformation : LowranceAssetSourceInformation
    {
        public LowranceRouteSourceInformation(short usrVersion, LowranceLegacyUid uid, uint uidOrigin, short routeVersion)
            : base(usrVersion, uid, uidOrigin)
        {
            RouteVersion = routeVersion;
        }

        public short RouteVersion { get; }

        /// <summary>
        /// As for waypoints: origin from the unit part of the uid, route version equal to the file
        /// version.
        /// </summary>
        public static LowranceRouteSourceInformation CreateDefaultInformationForExport(short usrVersion, LowranceLegacyUid uid)
        {
            return new LowranceRouteSourceInformation(usrVersion, uid, uid.UidUnit, usrVersion);
        }
    }
}
