/*
 * Remembers the display status, symbol and colour number last used for a waypoint, as a
 * serializable record.
 */
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    public class RecentWaypointSettings
    {
        public Waypoint.WaypointDisplayStatus DisplayStatus { get; set; }
        public eLowranceWaypointSymbol Symbol { get; set; }
        public int ColourId { get; set; }
    }
}
