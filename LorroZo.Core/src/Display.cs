using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LorroZo.Core.Utils;

namespace LorroZo.Core.Geo.Display
{
    public enum eTimeDisplaySetting
    {
        UTC,
        Local,
    }

    /// <summary>
    /// Coordinate format. Degrees, Minutes and Seconds are the names the coordinate text box uses
    /// for its masks: Seconds is the decimal-degree mask, Minutes the degrees and decimal minutes,
    /// Degrees the degrees-minutes-seconds mask.
    /// </summary>
    public enum eGPSDisplaySetting
    {
        DecimalDegrees,
        DegreesDecimalMinutes,
        DegreesMinutesSeconds,
        DegreesMinutesDecimal = DegreesDecimalMinutes,
        Seconds = DecimalDegrees,
        Minutes = DegreesDecimalMinutes,
        Degrees = DegreesMinutesSeconds,
    }

    public enum eDepthUnitsSetting
    {
        Metres,
        Feet,
        Metric = Metres,
        DepthMeters = Metres,
        DepthFeet = Feet,
        feet = Feet,
    }

    public enum eSpeedUnitsSetting
    {
        Knots,
        KilometersHour,
        StatuteMilesHour,
        SpeedKnots = Knots,
        SpeedKph = KilometersHour,
    }

    public enum eDistanceUnitsSetting
    {
        Metric,
        Imperial,
        Metres = Metric,
        Kilometers = Metric,
        Feet = Imperial,
        eFeet = Imperial,
        Miles = Imperial,
    }

    public enum eTemperatureUnitsSetting
    {
        Centigrade,
        Fahrenheit,
    }

    /// <summary>
    /// Coordinates as text in the shape of the coordinate text box masks: hemisphere letter, three
    /// degree digits, then "." and the fraction, e.g. N012.345678, N012.34.567 (degrees, minutes
    /// with three decimals) or N012.34.56 (degrees, minutes, seconds).
    /// </summary>
    public static class GPSCoordinateConverter
    {
        public static string DecimalLatitudeToString(double latitude, eGPSDisplaySetting setting) =>
            Format(latitude, latitude < 0 ? 'S' : 'N', setting);

        public static string DecimalLongitudeToString(double longitude, eGPSDisplaySetting setting) =>
            Format(longitude, longitude < 0 ? 'W' : 'E', setting);

        public static double? StringToDecimalLatitude(string text, eGPSDisplaySetting setting) => Parse(text, setting, 90, 'S');

        public static double? StringToDecimalLongitude(string text, eGPSDisplaySetting setting) => Parse(text, setting, 180, 'W');

        private static string Format(double value, char hemisphere, eGPSDisplaySetting setting)
        {
            var abs = Math.Abs(value);
            switch (setting)
            {
                case eGPSDisplaySetting.DegreesDecimalMinutes:
                {
                    var thousandths = (long)Math.Round(abs * 60000);
                    return string.Format(CultureInfo.InvariantCulture, "{0}{1:000}.{2:00}.{3:000}", hemisphere,
                        thousandths / 60000, thousandths % 60000 / 1000, thousandths % 1000);
                }
                case eGPSDisplaySetting.DegreesMinutesSeconds:
                {
                    var seconds = (long)Math.Round(abs * 3600);
                    return string.Format(CultureInfo.InvariantCulture, "{0}{1:000}.{2:00}.{3:00}", hemisphere,
                        seconds / 3600, seconds % 3600 / 60, seconds % 60);
                }
                default:
                {
                    var millionths = (long)Math.Round(abs * 1000000);
                    return string.Format(CultureInfo.InvariantCulture, "{0}{1:000}.{2:000000}", hemisphere,
                        millionths / 1000000, millionths % 1000000);
                }
            }
        }

        /// <summary>
        /// Reads the hemisphere letter (or a leading minus) and the digit groups of the text as the
        /// setting's parts: degrees, then minutes, then seconds, the last one with an optional
        /// decimal fraction. Also reads forms like "S 12° 34.567'". Null when nothing valid is found.
        /// </summary>
        private static double? Parse(string text, eGPSDisplaySetting setting, double limit, char negative)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var groups = Regex.Matches(text, @"\d+").Cast<Match>().Select(m => m.Value).ToList();
            if (groups.Count == 0) return null;
            var parts = setting == eGPSDisplaySetting.DegreesMinutesSeconds ? 3 : setting == eGPSDisplaySetting.DegreesDecimalMinutes ? 2 : 1;
            var values = new double[parts];
            for (var i = 0; i < parts && i < groups.Count; i++)
            {
                var number = groups[i];
                if (i == parts - 1 && groups.Count > parts) number += "." + groups[parts];
                values[i] = double.Parse(number, CultureInfo.InvariantCulture);
            }
            if (values.Skip(1).Any(v => v >= 60)) return null;
            var result = values[0] + (parts > 1 ? values[1] / 60 : 0) + (parts > 2 ? values[2] / 3600 : 0);
            if (result > limit) return null;
            var upper = text.Trim().ToUpperInvariant();
            return upper.IndexOf(negative) >= 0 || upper.StartsWith("-") ? -result : result;
        }
    }

    public static class UnitsFormatter
    {
        /// <summary>A depth in cm in the chosen unit with one decimal, e.g. "12.3 m".</summary>
        public static string FormatDepth(double cm, bool withSuffix, eDepthUnitsSetting setting) =>
            UnitsConversion.depth_in_unit(cm, setting).ToString("F1") + (withSuffix ? " " + short_depth_suffix(setting) : string.Empty);

        public static string short_depth_suffix(eDepthUnitsSetting setting) => setting == eDepthUnitsSetting.Feet ? "ft" : "m";

        public static string long_depth_suffix(eDepthUnitsSetting setting) => setting == eDepthUnitsSetting.Feet ? "feet" : "metres";

        public static string alarm_distance_suffix(eDistanceUnitsSetting setting) => setting == eDistanceUnitsSetting.Imperial ? "ft" : "m";

        public static string speed_units_string(eSpeedUnitsSetting setting)
        {
            switch (setting)
            {
                case eSpeedUnitsSetting.KilometersHour: return "km/h";
                case eSpeedUnitsSetting.StatuteMilesHour: return "mph";
                default: return "kn";
            }
        }
    }
}
