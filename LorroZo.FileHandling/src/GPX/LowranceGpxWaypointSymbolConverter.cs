using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace LorroZo.FileHandling.GPX
{
    /// <summary>
    /// Converts Lowrance symbol and colour ids to and from a GPX sym string written as
    /// "Symbol, Colour", e.g. "BigFish, Red". The colour id is the position in the symbol's colour
    /// scheme; an id outside the scheme is written as its number. Unknown text reads as id 0.
    /// </summary>
    public static class LowranceGpxWaypointSymbolConverter
    {
        public static int GpxStringToInt(string sym)
        {
            eLowranceWaypointSymbol symbol;
            return Enum.TryParse(SymPart(sym, 0), out symbol) ? (int)symbol : 0;
        }

        public static int GpxStringToColourId(string sym)
        {
            var colourPart = SymPart(sym, 1);
            int colourId;
            if (int.TryParse(colourPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out colourId))
                return colourId;
            eLowranceColours colour;
            if (!Enum.TryParse(colourPart, out colour))
                return 0;
            return Math.Max(0, LowranceColourSchemeForWaypoint((eLowranceWaypointSymbol)GpxStringToInt(sym)).IndexOf(colour));
        }

        public static string UsrIdColourIdToGpxString(int symbolId, int colourId)
        {
            var scheme = LowranceColourSchemeForWaypoint((eLowranceWaypointSymbol)symbolId);
            var colour = colourId >= 0 && colourId < scheme.Count ? NameOf<eLowranceColours>((int)scheme[colourId]) : colourId.ToString(CultureInfo.InvariantCulture);
            return NameOf<eLowranceWaypointSymbol>(symbolId) + ", " + colour;
        }

        // The first declared name of a value, so aliases of it are never written.
        private static string NameOf<T>(int value) =>
            typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (int)f.GetValue(null) == value)?.Name
            ?? value.ToString(CultureInfo.InvariantCulture);

        private static string SymPart(string sym, int index)
        {
            var parts = (sym ?? string.Empty).Split(',');
            return parts.Length > index ? parts[index].Trim() : string.Empty;
        }
    }
}
