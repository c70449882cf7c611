/*
 * Turns a distance in metres into display text, picking miles/feet or kilometres/metres from
 * DisplaySettings.DistanceUnitsSetting. The conversion only goes one way, because ConvertBack
 * throws.
 */
using LorroZo.Core.Geo.Display;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
    public sealed class DistanceUnitsConverter : IValueConverter
    {
        public DistanceUnitsConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double distance = (double)value;
            // A negative distance gets a fixed resource string instead of a number.
            if (distance < 0.0)
            {
                return StringResources.GetString(997680334);
            }
            if (DisplaySettings.DistanceUnitsSetting == eDistanceUnitsSetting.Feet)
            {
                // Above one mile (1609.34 m) the value is shown in miles, otherwise in whole feet:
                // 3218.68 gives 2 and 100 gives 328 after truncation.
                if (distance > 1609.34)
                {
                    return string.Format(StringResources.GetString(997682105), distance / 1609.34);
                }
                return string.Format(StringResources.GetString(997682056), (int)(distance * 3.28084));
            }
            // Metric mode switches to kilometres above 1000, so 2500 gives 2.5, while 999.9 gives
            // 999 whole metres.
            if (distance > 1000.0)
            {
                return string.Format(StringResources.GetString(997682079), distance / 1000.0);
            }
            return string.Format(StringResources.GetString(997682159), (int)distance);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
