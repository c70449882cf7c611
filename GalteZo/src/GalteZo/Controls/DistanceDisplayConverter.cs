/*
 * Formats a distance in metres as text in the user's chosen units, switching to the larger unit
 * above a threshold.
 */
using LorroZo.Core.Geo.Display;
using GalteZo.UserSettings;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalteZo.Controls
{
    public class DistanceDisplayConverter : IValueConverter
    {
        private const double MetresPerMile = 1609.34;
        private const double FeetPerMetre = 3.28084;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double x = (double)value;

            if (x < 0)
            {
                return "-";
            }

            var setting = UserSettingsSerializer.DistanceUnitsSetting;

            if (setting == eDistanceUnitsSetting.eFeet)
            {
                // For example, 2000 m gives 1.24 mi. and 500 m gives 1640 ft, because feet are
                // truncated rather than rounded.
                return x > MetresPerMile ? $"{x / MetresPerMile:F2} mi." : $"{(int) (x * FeetPerMetre)} ft";
            }

            // Any other setting uses metric, so 1500 gives 1.50 km, while exactly 1000 stays 1000
            // m.
            return x > 1000 ? $"{x / 1000d:F2} km" : $"{(int) x} m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
