/*
 * Defines the ids for Lowrance waypoint symbols, colours and colour schemes, plus two static
 * tables linking them: each symbol maps to a scheme, and each scheme maps to an ordered list of
 * colours. The static constructor builds both tables once, and they are exposed as shared
 * dictionaries. LowranceColourSchemeForWaypoint chains the two lookups, from symbol to scheme to
 * list. If either lookup misses, it falls back to the one-colour ColourSchemeNone list. The symbol
 * and colour enums also carry alias names from other naming tables; an alias has the same numeric
 * value as its target, so it reaches the same table entries without extra keys.
 */
using System.Collections.Generic;

namespace LorroZo.Models.GPSAssets.Waypoints
{
    /// <summary>
    /// Every member used here is static, so callers reach the tables and the lookup without an
    /// instance.
    /// </summary>
    public class WaypointSymbols
    {
        public enum eLowranceColourSchemes
        {
            ColourScheme1,
            ColourScheme2,
            ColourScheme3,
            ColourScheme4,
            ColourScheme5,
            ColourScheme6,
            ColourScheme7,
            ColourScheme8,
            ColourScheme9,
            /// <summary>
            /// Maps to a one-entry list holding only White. LowranceColourSchemeForWaypoint also
            /// returns this list when a symbol or scheme lookup misses.
            /// </summary>
            ColourSchemeNone
        }

        /// <summary>
        /// Members without an initializer number upward from 0 in declaration order, so Circle is 0
        /// and Money is 69. Inserting or reordering a member in that run shifts every id after it.
        /// The aliases below refer to member names, not numbers, so they move with their targets.
        /// </summary>
        public enum eLowranceWaypointSymbol
        {
            Circle,
            Diamond,
            Cross,
            BigFish,
            SmallFish,
            SchoolFish,
            LongFish,
            DropOff,
            Hole,
            Hump,
            LongGrass,
            ShortGrass,
            Rocks,
            L_Cross,
            House,
            Car,
            Store,
            Gas,
            ForkAndSpoon,
            Phone,
            Plane,
            ExitSign,
            StopSign,
            Exclamation,
            TrafficLight,
            USFlag,
            Man,
            RestRoom,
            Tree,
            Mountains,
            CampSite,
            PicnicTable,
            Deer,
            DeerTracks,
            TurkeyTracks,
            TreeStand,
            Bridge,
            SkullAndCrossbones,
            Fish,
            TwoFish,
            DiveFlag,
            Wreck,
            Anchor,
            Boat,
            BoatRamp,
            FlagBuoy,
            Dam,
            Swimmer,
            Pier,
            LandFeature,
            GlobalLocation,
            Note,
            Ghost,
            Letter,
            MultiTreasure,
            Mystery,
            Treasure,
            WebCam,
            Sun,
            MusicalNote,
            Camera,
            Star,
            CoffeeMug,
            Books,
            HistoricalMarker,
            Tools,
            Favourite,
            Arena,
            GolfCourse,
            /// <summary>
            /// Money is the last implicitly numbered member; every name after it has an explicit
            /// initializer. A new member without an initializer placed after the aliases would take
            /// the previous alias's value plus one. For example, after OvalRed = LongFish it would
            /// get LongFish + 1, which collides with DropOff.
            /// </summary>
            Money,
            // LorroZo.FileHandling USR3 converter names: same USR3 id as in its twin (LorroZo/src/FileHandling) converter.
            ANCHOR = Circle, BAIT = Cross, BOAT = Hole, BOUY_BLUE = Hump, BOUY_GREEN = LongGrass,
            /// <summary>
            /// No USR3 name points at Diamond, BigFish, SmallFish, SchoolFish, LongFish, DropOff or
            /// ShortGrass. From House through Money, each primary id has exactly one USR3 name, in
            /// the same order.
            /// </summary>
            BOUY_ORANGE = Rocks, BOUY_RED = L_Cross, FUEL = House, FISH = Car, FLASHER = Store, AIRPLANE = Gas,
            SKULL_DANGER = ForkAndSpoon, FISH_ON_BOTTOM = Phone, FISH_QUESTION = Plane, FLAG_BLUE = ExitSign,
            FLAG_GREEN = StopSign, FLAG_ORANGE = Exclamation, FLAG_RED = TrafficLight, FOOD = USFlag, HELP = Man,
            HOUSE = RestRoom, LIGHTHOUSE = Tree, PERSON_MIDDLE = Mountains, SKULL_POISON = CampSite,
            RAGTAG = PicnicTable, SHOP = Deer, SUN = DeerTracks, SUBMERGED = TurkeyTracks, TENT = TreeStand,
            DEER = Bridge, CONTACT = SkullAndCrossbones, RESTAURANT = Fish, FAMILY = TwoFish, PARKING = DiveFlag,
            CAMPING = Wreck, SMILE = Anchor, SKULL_HAT = Boat, STAR = BoatRamp, HEART = FlagBuoy, WRENCH = Dam,
            CLAMP = Swimmer, PICNIC_AREA = Pier, BOAT_RAMP = LandFeature, BOAT_SCHOOL = GlobalLocation,
            IRON_BLOCK = Note, WAKEBOARD_TOW = Ghost, ANCHOR_PREVENT = Letter, BOAT_GAS = MultiTreasure,
            BOUY_FISH = Mystery, FLAG_OSCAR = Treasure, POT_LOBSTER = WebCam, SKULL_ANGRY = Sun, RAIN = MusicalNote,
            SHIP_CAPSISED = Camera, SHIP = Star, PIN_BLUE = CoffeeMug, PIN_GREEN = Books,
            PIN_ORANGE = HistoricalMarker, PIN_RED = Tools, GEAR = Favourite, MAST = Arena, TEMP_HIGH = GolfCourse,
            TEMP_LOW = Money,
            // GalteZo image table names: by meaning where clear, else the nearest unused id by position, so
            // every id keeps one image.
            SmallCircle = BigFish, ConcreteRamp = SmallFish, DamsSpillways = Dam, Depth = DropOff, Event = Hole,
            ExclamationPoint = Exclamation, Fuel = Gas, HazardArea = Rocks, Marine = L_Cross,
            MarkerBuoyOrange = FlagBuoy, Ruin = Store, Sod = ForkAndSpoon, SunkBoat = Plane, Buoy = ExitSign,
            Square = TrafficLight, DivingBoard = DiveFlag, Stand = TreeStand, Duck = USFlag, Geese = Mountains,
            Refuge = PicnicTable, Fishing = Deer, Hunting = DeerTracks, SkiBoatZone = TurkeyTracks,
            Restroom = RestRoom, Shelter = Car, Pumpout = Swimmer, Buddy = Man, NoWake = Pier, Sailing = LandFeature,
            Water = GlobalLocation, Pennant = Note, Cabin = Ghost, Campground = CampSite, Fire = Letter,
            VehicleRepair = MultiTreasure, Fish2 = TwoFish, Fish3 = SchoolFish, Skull = SkullAndCrossbones,
            Stop = StopSign, Telephone = Phone, Toilets = Mystery, Waypoint = Treasure, TriangleMagenta = WebCam,
            TriangleRed = Sun, TriangleYellow = MusicalNote, TriangleLightGreen = Camera, TriangleLightBlue = Star,
            TriangleNavyBlue = CoffeeMug, TriangleBlack = Books, TriangleGray = HistoricalMarker,
            TriangleViolet = Tools, TriangleBrown = Favourite, TriangleOrange = Arena, TriangleDarkGreen = Money,
            TriangleChartreuse = ShortGrass, TriangleAqua = LongGrass, SquareBlue = Hump, OvalRed = LongFish
        }

        /// <summary>
        /// The eleven distinct colour ids are numbered 0 through 10 in declaration order, from Blue
        /// to Turquoise.
        /// </summary>
        public enum eLowranceColours
        {
            Blue,
            Magenta,
            Red,
            Yellow,
            Green,
            Cyan,
            White,
            Purple,
            Gold,
            LightGreen,
            Turquoise,
            // Names the GalteZo colour table uses, by position in the same order.
            Pink = Magenta, LightBlue = Cyan, Black = White, Violet = Purple, Orange = Gold, Chartreuse = LightGreen,
            Aqua = Turquoise
        }

        /// <summary>
        /// Maps each scheme to its ordered colour list. The field is assigned only in the static
        /// constructor, but the dictionary and its lists remain mutable.
        /// </summary>
        private static readonly Dictionary<eLowranceColourSchemes, List<eLowranceColours>> lowranceColourSchemes;

        /// <summary>
        /// Maps each symbol to the scheme that supplies its colours. It is keyed by primary symbol
        /// names, and every alias shares one of those values, so any declared symbol name finds an
        /// entry.
        /// </summary>
        private static readonly Dictionary<eLowranceWaypointSymbol, eLowranceColourSchemes> lowranceWaypointColourSchemes;

        /// <summary>
        /// Returns the stored dictionary itself, not a copy, so a change made through it by any
        /// caller is seen by every other caller, including LowranceColourSchemeForWaypoint.
        /// </summary>
        public static Dictionary<eLowranceColourSchemes, List<eLowranceColours>> LowranceColourSchemes
        {
            get { return lowranceColourSchemes; }
        }

        /// <summary>
        /// Returns the shared instance in the same way, so edits to it change the scheme that
        /// LowranceColourSchemeForWaypoint picks.
        /// </summary>
        public static Dictionary<eLowranceWaypointSymbol, eLowranceColourSchemes> LowranceWaypointColourSchemes
        {
            get { return lowranceWaypointColourSchemes; }
        }

        /// <summary>
        /// The runtime runs this once, before the first use of any static member, and it fills both
        /// tables. A duplicate key in either collection initializer makes Add throw, which surfaces
        /// as a TypeInitializationException and leaves the class unusable for the rest of the
        /// process.
        /// </summary>
        static WaypointSymbols()
        {
            // Nine schemes hold seven colours each, and ColourSchemeNone holds only White.
            // ColourScheme3 is exactly the first seven colour ids in declaration order. White
            // comes last in every seven-colour list except ColourScheme8, where it comes first and
            // Yellow ends the list. List keeps the order written here.
            lowranceColourSchemes =
                new Dictionary<eLowranceColourSchemes, List<eLowranceColours>>()
                {
                    {
                        eLowranceColourSchemes.ColourScheme1, new List<eLowranceColours>()
                        {
                            eLowranceColours.Red,
                            eLowranceColours.Yellow,
                            eLowranceColours.Green,
                            eLowranceColours.Cyan,
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme2, new List<eLowranceColours>()
                        {
                            eLowranceColours.Green,
                            eLowranceColours.Turquoise,
                            eLowranceColours.Blue,
                            eLowranceColours.Purple,
                            eLowranceColours.Magenta,
                            eLowranceColours.Gold,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme3, new List<eLowranceColours>()
                        {
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.Red,
                            eLowranceColours.Yellow,
                            eLowranceColours.Green,
                            eLowranceColours.Cyan,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme4, new List<eLowranceColours>()
                        {
                            eLowranceColours.Yellow,
                            eLowranceColours.Green,
                            eLowranceColours.Cyan,
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.Red,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme5, new List<eLowranceColours>()
                        {
                            eLowranceColours.Cyan,
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.Red,
                            eLowranceColours.Yellow,
                            eLowranceColours.Green,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme6, new List<eLowranceColours>()
                        {
                            eLowranceColours.Blue,
                            eLowranceColours.Purple,
                            eLowranceColours.Magenta,
                            eLowranceColours.Gold,
                            eLowranceColours.Yellow,
                            eLowranceColours.Green,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme7, new List<eLowranceColours>()
                        {
                            eLowranceColours.Green,
                            eLowranceColours.Cyan,
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.Gold,
                            eLowranceColours.LightGreen,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme8, new List<eLowranceColours>()
                        {
                            eLowranceColours.White,
                            eLowranceColours.LightGreen,
                            eLowranceColours.Green,
                            eLowranceColours.Blue,
                            eLowranceColours.Purple,
                            eLowranceColours.Magenta,
                            eLowranceColours.Yellow
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourScheme9, new List<eLowranceColours>()
                        {
                            eLowranceColours.Green,
                            eLowranceColours.Cyan,
                            eLowranceColours.Blue,
                            eLowranceColours.Magenta,
                            eLowranceColours.Red,
                            eLowranceColours.Yellow,
                            eLowranceColours.White
                        }
                    },
                    {
                        eLowranceColourSchemes.ColourSchemeNone, new List<eLowranceColours>()
                        {
                            eLowranceColours.White
                        }
                    },
                };

            // Holds one entry per primary symbol, Circle through Money, in declaration order.
            // Adding an entry for an alias such as ANCHOR would repeat the key Circle and throw.
            // Schemes are shared; for example, Circle, Diamond and Cross all use ColourScheme3.
            lowranceWaypointColourSchemes = new Dictionary<eLowranceWaypointSymbol, eLowranceColourSchemes>()
            { 
                {eLowranceWaypointSymbol.Circle, eLowranceColourSchemes.ColourScheme3 },
                {eLowranceWaypointSymbol.Diamond, eLowranceColourSchemes.ColourScheme3 },
                {eLowranceWaypointSymbol.Cross, eLowranceColourSchemes.ColourScheme3 },
                {eLowranceWaypointSymbol.BigFish, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.SmallFish, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.SchoolFish, eLowranceColourSchemes.ColourScheme6},
                {eLowranceWaypointSymbol.LongFish, eLowranceColourSchemes.ColourScheme6},
                {eLowranceWaypointSymbol.DropOff, eLowranceColourSchemes.ColourScheme6},
                {eLowranceWaypointSymbol.Hole, eLowranceColourSchemes.ColourScheme6},
                {eLowranceWaypointSymbol.Hump, eLowranceColourSchemes.ColourScheme6},
                {eLowranceWaypointSymbol.LongGrass, eLowranceColourSchemes.ColourScheme7},
                {eLowranceWaypointSymbol.ShortGrass, eLowranceColourSchemes.ColourScheme7},
                {eLowranceWaypointSymbol.Rocks, eLowranceColourSchemes.ColourScheme8},
                {eLowranceWaypointSymbol.L_Cross, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.House, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.Car, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.Store, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.Gas, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.ForkAndSpoon, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Phone, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Plane, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.ExitSign, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.StopSign, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Exclamation, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.TrafficLight, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.USFlag, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Man, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.RestRoom, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Tree, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.Mountains, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.CampSite, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.PicnicTable, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Deer, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.DeerTracks, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.TurkeyTracks, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.TreeStand, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.Bridge, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.SkullAndCrossbones, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Fish, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.TwoFish, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.DiveFlag, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Wreck, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Anchor, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Boat, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.BoatRamp, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.FlagBuoy, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.Dam, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.Swimmer, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.Pier, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.LandFeature, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.GlobalLocation, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Note, eLowranceColourSchemes.ColourScheme5},
                {eLowranceWaypointSymbol.Ghost, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Letter, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.MultiTreasure, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.Mystery, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.Treasure, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.WebCam, eLowranceColourSchemes.ColourScheme5},
                {eLowranceWaypointSymbol.Sun, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.MusicalNote, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.Camera, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Star, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.CoffeeMug, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.Books, eLowranceColourSchemes.ColourScheme3},
                {eLowranceWaypointSymbol.HistoricalMarker, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.Tools, eLowranceColourSchemes.ColourScheme4},
                {eLowranceWaypointSymbol.Favourite, eLowranceColourSchemes.ColourScheme1},
                {eLowranceWaypointSymbol.Arena, eLowranceColourSchemes.ColourSchemeNone},
                {eLowranceWaypointSymbol.GolfCourse, eLowranceColourSchemes.ColourScheme2},
                {eLowranceWaypointSymbol.Money, eLowranceColourSchemes.ColourScheme9 }
            };
        }

        /// <summary>
        /// Looks up the symbol's scheme, then that scheme's colour list, and returns the stored
        /// list instance rather than a copy. For example, Money maps to ColourScheme9, giving
        /// Green, Cyan, Blue, Magenta, Red, Yellow, White. TEMP_LOW resolves the same way because
        /// it equals Money.
        /// </summary>
        public static List<eLowranceColours> LowranceColourSchemeForWaypoint(eLowranceWaypointSymbol waypointSymbol)
        {
            // Every declared symbol has an entry, so this check fails only for a value outside the
            // declared ids, such as one cast from an out-of-range integer.
            if (LowranceWaypointColourSchemes.ContainsKey(waypointSymbol))
            {
                var fColourScheme = LowranceWaypointColourSchemes[waypointSymbol];
                // Guards against a scheme that has no colour list; both misses end at the same
                // fallback below.
                if (LowranceColourSchemes.ContainsKey(fColourScheme))
                {
                    return LowranceColourSchemes[fColourScheme];
                }
            }

            // Returns the one-entry White list of ColourSchemeNone. This indexer throws
            // KeyNotFoundException if that key is ever removed from the table.
            return LowranceColourSchemes[eLowranceColourSchemes.ColourSchemeNone];
        }
    }
}
