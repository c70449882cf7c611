/*
 * Turns a latitude in decimal degrees into text in the coordinate format held in user settings,
 * passing the formatting to the shared coordinate converter.
 */
using LorroZo.Core.Geo.Display;
using GalteZo.UserSettings;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalteZo.Controls
{
    public class LatitudeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws, and the setting is read again
            // on every call.
            var lat = GPSCoordinateConverter.DecimalLatitudeToString((double) value, UserSettingsSerializer.GPSDisplaySetting);
            return lat;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
