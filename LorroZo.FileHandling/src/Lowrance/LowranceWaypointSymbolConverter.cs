/*
 * Translates numeric waypoint symbol IDs into eLowranceWaypointSymbol values through a fixed
 * table. The static constructor fills the table once, before the first call to
 * SymbolForSymbolIDv3, and after that the table is only read. An ID the table does not hold comes
 * back as ANCHOR. That is the same value the table gives for 10000, so a caller cannot tell a
 * known anchor from an unknown ID.
 */
using System.Collections.Generic;

namespace LorroZo.FileHandling.Lowrance
{
    /// <summary>
    /// The class has no access modifier, so it is internal and usable only inside this assembly. It
    /// needs no instance because its only state is the static table.
    /// </summary>
    static class LowranceWaypointSymbolConverter
    {
        /// <summary>
        /// Keys are raw symbol IDs and values are enum members. The keys have gaps, so a symbol is
        /// found by dictionary lookup and not by arithmetic on the ID.
        /// </summary>
        static Dictionary<int, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol> LowranceSymbolLookup;
        /// <summary>
        /// The runtime runs this once, before the first use of the class, so the table is complete
        /// before any lookup.
        /// </summary>
        static LowranceWaypointSymbolConverter()
        {
            // The collection initializer calls Add for each pair. A repeated key would throw
            // ArgumentException here, the type would then fail to initialise, and every later use
            // would throw TypeInitializationException. Entries need not be in key order: 10087,
            // 10086, 10083 and 10084 sit near the top, and 10062 to 10082 come last. IDs with no
            // entry include 10001, 10002, 10004, 10005, 10042 to 10061 and 10085.
            LowranceSymbolLookup = new Dictionary<int, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol>()
            {
                { 10000, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.ANCHOR },
                { 10003, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BAIT },
                { 10087, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOAT },
                { 10086, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOUY_BLUE },
                { 10083, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOUY_GREEN },
                { 10084, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOUY_ORANGE },
                { 10006, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOUY_RED },
                { 10007, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FUEL },
                { 10008, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FISH },
                { 10009, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLASHER },
                { 10010, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.AIRPLANE},
                { 10011, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SKULL_DANGER },
                { 10012, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FISH_ON_BOTTOM },
                { 10013, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FISH_QUESTION },
                { 10014, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLAG_BLUE },
                { 10015, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLAG_GREEN },
                { 10016, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLAG_ORANGE },
                { 10017, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLAG_RED },
                { 10018, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FOOD },
                { 10019, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.HELP },
                { 10020, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.HOUSE },
                { 10021, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.LIGHTHOUSE },
                { 10022, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PERSON_MIDDLE },
                { 10023, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SKULL_POISON },
                { 10024, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.RAGTAG },
                { 10025, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SHOP },
                { 10026, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SUN },
                { 10027, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SUBMERGED },
                { 10028, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.TENT },
                { 10029, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.DEER },
                { 10030, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.CONTACT },
                { 10031, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.RESTAURANT },
                { 10032, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FAMILY },
                { 10033, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PARKING},
                { 10034, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.CAMPING},
                { 10035, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SMILE},
                { 10036, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SKULL_HAT},
                { 10037, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.STAR},
                { 10038, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.HEART},
                { 10039, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.WRENCH},
                { 10040, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.CLAMP },
                { 10041, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PICNIC_AREA},
                { 10062, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOAT_RAMP},
                { 10063, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOAT_SCHOOL},
                { 10064, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.IRON_BLOCK},
                { 10065, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.WAKEBOARD_TOW},
                { 10066, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.ANCHOR_PREVENT},
                { 10067, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOAT_GAS},
                { 10068, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.BOUY_FISH},
                { 10069, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.FLAG_OSCAR},
                { 10070, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.POT_LOBSTER},
                { 10071, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SKULL_ANGRY},
                { 10072, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.RAIN},
                { 10073, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SHIP_CAPSISED},
                { 10074, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.SHIP},
                { 10075, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PIN_BLUE},
                { 10076, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PIN_GREEN},
                { 10077, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PIN_ORANGE},
                { 10078, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.PIN_RED},
                { 10079, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.GEAR},
                { 10080, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.MAST},
                { 10081, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.TEMP_HIGH},
                { 10082, Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.TEMP_LOW}
            };
        }

        /// <summary>
        /// Returns the enum member stored for symbolId, or ANCHOR when the ID has no entry.
        /// Example: 10008 gives FISH, while 10050, which falls in the gap between 10041 and 10062,
        /// gives ANCHOR. An unknown ID never throws, and the result is an enum value, so it is
        /// never null.
        /// </summary>
        public static Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol SymbolForSymbolIDv3(int symbolId)
        {
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for a missing
            // key. Any int is accepted, including zero and negative values.
            if (LowranceSymbolLookup.ContainsKey(symbolId))
                return LowranceSymbolLookup[symbolId];
            else
                return Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol.ANCHOR;
        }
    }
}
