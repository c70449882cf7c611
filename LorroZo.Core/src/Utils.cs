/*
 * Helpers for angle conversion, tolerance comparison, unit conversion and byte-order swapping. The
 * unit pairs take a stored base value (depth in cm, alarm distance in metres, temperature in
 * Celsius) to the chosen display unit and back, and each "to units" method is undone by its
 * partner. Every conversion shares the one 30.48 cm-per-foot constant, so a round trip through
 * feet returns the starting value apart from floating-point error.
 */
using System;
using LorroZo.Core.Geo.Display;

namespace LorroZo.Core.Utils
{
    public static class MathUtils
    {
        public static double to_radians(this double degrees) => degrees * Math.PI / 180.0;

        public static double to_degrees(this double radians) => radians * 180.0 / Math.PI;

        /// <summary>
        /// The tolerance is absolute and inclusive, not relative to the size of the values: 1.0 and
        /// 1.0 + 1e-10 count as equal, but at large magnitudes the 1e-9 default amounts to an exact
        /// test.
        /// </summary>
        public static bool within_epsilon(this double a, double b, double epsilon = 1e-9) => Math.Abs(a - b) <= epsilon;

        public static bool within_epsilon(this float a, float b, float epsilon = 1e-6f) => Math.Abs(a - b) <= epsilon;
    }

    public static class UnitsConversion
    {
        /// <summary>
        /// An exact definition; metres-to-feet and feet-to-metres both use it, so they stay
        /// inverses of each other.
        /// </summary>
        private const double CmPerFoot = 30.48;
        private const double KmPerNauticalMile = 1.852;
        private const double KmPerStatuteMile = 1.609344;

        /// <summary>Whole centimetres (rounded).</summary>
        public static int feet_to_cm(double feet) => (int)Math.Round(feet * CmPerFoot);

        /// <summary>
        /// Example: 10 m gives 1000 / 30.48 ≈ 32.81 ft.
        /// </summary>
        public static double meters_to_feet(double metres) => metres * 100.0 / CmPerFoot;

        public static double nautical_miles_to_km(double miles) => miles * KmPerNauticalMile;

        public static double km_to_nautical_miles(double km) => km / KmPerNauticalMile;

        /// <summary>A depth in cm shown in metres or feet.</summary>
        public static double depth_in_unit(double cm, eDepthUnitsSetting setting) =>
            setting == eDepthUnitsSetting.Feet ? cm / CmPerFoot : cm / 100.0;

        /// <summary>
        /// The inverse of depth_in_unit, for example 10 ft gives 304.8 cm. Unlike feet_to_cm it
        /// does not round to whole centimetres.
        /// </summary>
        public static double depth_in_units_to_depth_cm(double depth, eDepthUnitsSetting setting) =>
            setting == eDepthUnitsSetting.Feet ? depth * CmPerFoot : depth * 100.0;

        /// <summary>An alarm distance in metres shown in metres or feet.</summary>
        public static double AlarmDistanceInUnits(double metres, eDistanceUnitsSetting setting) =>
            setting == eDistanceUnitsSetting.Imperial ? meters_to_feet(metres) : metres;

        /// <summary>
        /// The inverse of AlarmDistanceInUnits: 100 ft gives 100 * 30.48 / 100 = 30.48 m.
        /// </summary>
        public static double AlarmDistanceInUnitsToAlarmDistanceMetres(double distance, eDistanceUnitsSetting setting) =>
            setting == eDistanceUnitsSetting.Imperial ? distance * CmPerFoot / 100.0 : distance;

        public static double speed_metres_per_second_to_speed_in_units(double metresPerSecond, eSpeedUnitsSetting setting)
        {
            // The factor 3.6 turns m/s into km/h. Any setting other than km/h or statute mph falls
            // to knots: 10 m/s is 36 km/h, ≈ 22.37 mph or ≈ 19.44 kn.
            var kmh = metresPerSecond * 3.6;
            switch (setting)
            {
                case eSpeedUnitsSetting.KilometersHour: return kmh;
                case eSpeedUnitsSetting.StatuteMilesHour: return kmh / KmPerStatuteMile;
                default: return kmh / KmPerNauticalMile;
            }
        }

        /// <summary>
        /// Example: 20 °C gives 68 °F. Any setting other than Fahrenheit returns the Celsius value
        /// unchanged.
        /// </summary>
        public static double temperature_c_to_temperature_in_units(double celsius, eTemperatureUnitsSetting setting) =>
            setting == eTemperatureUnitsSetting.Fahrenheit ? celsius * 9.0 / 5.0 + 32.0 : celsius;

        public static double temperature_in_units_to_temperature_c(double temperature, eTemperatureUnitsSetting setting) =>
            setting == eTemperatureUnitsSetting.Fahrenheit ? (temperature - 32.0) * 5.0 / 9.0 : temperature;
    }

    /// <summary>
    /// The int overload shifts as uint so that right shifts bring in zeros rather than copies of
    /// the sign bit: 0x12345678 becomes 0x78563412.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>Reverses the byte order (big-endian file data to little-endian).</summary>
        public static int swap_bytes(this int value) =>
            (int)(((uint)value >> 24) | (((uint)value >> 8) & 0xFF00) | (((uint)value << 8) & 0xFF0000) | ((uint)value << 24));

        /// <summary>
        /// The arithmetic right shift on short copies the sign bit, so the 0xFF mask keeps only the
        /// high byte. Example: -2 (0xFFFE) becomes 0xFEFF, which is -257.
        /// </summary>
        public static short swap_bytes(this short value) => (short)(((value >> 8) & 0xFF) | ((value & 0xFF) << 8));
    }
}
