/*
 * Maps five-digit Lowrance symbol IDs to eLowranceWaypointSymbol values through a dictionary that
 * is filled once and then only read. SymbolForSymbolIDv3 looks an ID up and falls back to Circle
 * for any ID that is not in the table.
 */
using System.Collections.Generic;
using LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace LorroZo.FileHandling.Lowrance
{
    internal static class LowranceWaypointSymbolConverter
    {
        /// <summary>
        /// The CLR runs this static constructor once, before the first call to SymbolForSymbolIDv3,
        /// so the lookup never sees a null map. The collection initializer calls Add for each pair,
        /// so adding an existing key would throw during type initialization and make every later
        /// call fail with TypeInitializationException.
        /// </summary>
        static LowranceWaypointSymbolConverter()
        {
            // IDs are not contiguous: 10001, 10002, 10004, 10005, 10042 to 10061 and 10085 are
            // absent and resolve to Circle through the fallback.
            _mapping = new Dictionary<int, eLowranceWaypointSymbol>
            {
                {10000, eLowranceWaypointSymbol.Circle},
                {10003, eLowranceWaypointSymbol.Cross},
                {10087, eLowranceWaypointSymbol.Hole},
                {10086, eLowranceWaypointSymbol.Hump},
                {10083, eLowranceWaypointSymbol.LongGrass},
                {10084, eLowranceWaypointSymbol.Rocks},
                {10006, eLowranceWaypointSymbol.L_Cross},
                {10007, eLowranceWaypointSymbol.House},
                {10008, eLowranceWaypointSymbol.Car},
                {10009, eLowranceWaypointSymbol.Store},
                {10010, eLowranceWaypointSymbol.Gas},
                {10011, eLowranceWaypointSymbol.ForkAndSpoon},
                {10012, eLowranceWaypointSymbol.Phone},
                {10013, eLowranceWaypointSymbol.Plane},
                {10014, eLowranceWaypointSymbol.ExitSign},
                {10015, eLowranceWaypointSymbol.StopSign},
                {10016, eLowranceWaypointSymbol.Exclamation},
                {10017, eLowranceWaypointSymbol.TrafficLight},
                {10018, eLowranceWaypointSymbol.USFlag},
                {10019, eLowranceWaypointSymbol.Man},
                {10020, eLowranceWaypointSymbol.RestRoom},
                {10021, eLowranceWaypointSymbol.Tree},
                {10022, eLowranceWaypointSymbol.Mountains},
                {10023, eLowranceWaypointSymbol.CampSite},
                {10024, eLowranceWaypointSymbol.PicnicTable},
                {10025, eLowranceWaypointSymbol.Deer},
                {10026, eLowranceWaypointSymbol.DeerTracks},
                {10027, eLowranceWaypointSymbol.TurkeyTracks},
                {10028, eLowranceWaypointSymbol.TreeStand},
                {10029, eLowranceWaypointSymbol.Bridge},
                {10030, eLowranceWaypointSymbol.SkullAndCrossbones},
                {10031, eLowranceWaypointSymbol.Fish},
                {10032, eLowranceWaypointSymbol.TwoFish},
                {10033, eLowranceWaypointSymbol.DiveFlag},
                {10034, eLowranceWaypointSymbol.Wreck},
                {10035, eLowranceWaypointSymbol.Anchor},
                {10036, eLowranceWaypointSymbol.Boat},
                {10037, eLowranceWaypointSymbol.BoatRamp},
                {10038, eLowranceWaypointSymbol.FlagBuoy},
                {10039, eLowranceWaypointSymbol.Dam},
                {10040, eLowranceWaypointSymbol.Swimmer},
                {10041, eLowranceWaypointSymbol.Pier},
                {10062, eLowranceWaypointSymbol.LandFeature},
                {10063, eLowranceWaypointSymbol.GlobalLocation},
                {10064, eLowranceWaypointSymbol.Note},
                {10065, eLowranceWaypointSymbol.Ghost},
                {10066, eLowranceWaypointSymbol.Letter},
                {10067, eLowranceWaypointSymbol.MultiTreasure},
                {10068, eLowranceWaypointSymbol.Mystery},
                {10069, eLowranceWaypointSymbol.Treasure},
                {10070, eLowranceWaypointSymbol.WebCam},
                {10071, eLowranceWaypointSymbol.Sun},
                {10072, eLowranceWaypointSymbol.MusicalNote},
                {10073, eLowranceWaypointSymbol.Camera},
                {10074, eLowranceWaypointSymbol.Star},
                {10075, eLowranceWaypointSymbol.CoffeeMug},
                {10076, eLowranceWaypointSymbol.Books},
                {10077, eLowranceWaypointSymbol.HistoricalMarker},
                {10078, eLowranceWaypointSymbol.Tools},
                {10079, eLowranceWaypointSymbol.Favourite},
                {10080, eLowranceWaypointSymbol.Arena},
                {10081, eLowranceWaypointSymbol.GolfCourse},
                {10082, eLowranceWaypointSymbol.Money},
            };
        }

        /// <summary>
        /// Assigned only by the static constructor; after that it is only read.
        /// </summary>
        private static Dictionary<int, eLowranceWaypointSymbol> _mapping;

        /// <summary>
        /// Returns the mapped symbol when the ID is a key, for example 10031 gives Fish, and Circle
        /// otherwise, for example 5. Because 10000 also maps to Circle, a Circle result does not
        /// show whether the ID was known.
        /// </summary>
        public static eLowranceWaypointSymbol SymbolForSymbolIDv3(int id)
        {
            if (_mapping.ContainsKey(id)) return _mapping[id];
            return eLowranceWaypointSymbol.Circle;
        }
    }
}
