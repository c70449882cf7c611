/*
 * One-way binding converter that turns a double longitude into display text using the current
 * global GPS display setting.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorroZo.Core.Geo.Display;

namespace Views
{
    public sealed class LongitudeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-double value throws at the cast.
            return GPSCoordinateConverter.DecimalLongitudeToString((double)value!, DisplaySettings.GPSDisplaySetting);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
