/*
 * Turns a waypoint symbol and an index from a multi-binding into a bitmap image.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorroZo.Models.GPSAssets.Waypoints;

#nullable disable
namespace Views;

internal sealed class WaypointSymbolConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects exactly the symbol and then the index; any other count yields null, so no image
        // is shown.
        if (values.Length != 2)
            return null;
        var symbol = values[0] as WaypointSymbols.eLowranceWaypointSymbol?;
        var index = values[1] as int?;
        // A first value that is not of the symbol enum type also yields no image.
        if (!symbol.HasValue)
            return null;
        // A missing or non-int index becomes -1; a symbol with index 3 passes 3.
        return WaypointSymbolFactory.GetWaypointSymbolImage(index ?? -1, symbol.Value).ToBitmapSource();
    }

    public object[] ConvertBack(object val, Type[] targetType, object p, CultureInfo c)
    {
        // Only one-way bindings are supported.
        throw new NotSupportedException();
    }
}
