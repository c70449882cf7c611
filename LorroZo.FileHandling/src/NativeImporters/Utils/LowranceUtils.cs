/*
 * Converts between this format's units and common ones: spherical Mercator metres and degrees
 * (with EARTH_RADIUS as the sphere radius), seconds since 2000-01-01 UTC, feet and centimetres,
 * nautical miles and metres, and Julian day numbers and dates.
 */
using System;
using LorroZo.Core.Utils;

namespace LorroZo.FileHandling.NativeImporters.Utils
{
    public static class LowranceUtils
    {
        const double EARTH_RADIUS = 6356752.3142;
        static DateTimeOffset date_time_2000 = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        const double FEET_IN_CM = 30.48;

        /// <summary>
        /// Inverse Mercator: an input of 0 gives 0 degrees, and results approach 90 degrees as the
        /// input grows.
        /// </summary>
        public static double lowrance_mercator_meter_to_latitude_degree(long latitude_mm) =>
            MathUtils.to_degrees(2 * Math.Atan(Math.Exp(latitude_mm / EARTH_RADIUS)) - Math.PI / 2);

        /// <summary>
        /// Result is rounded to int, as the longitude conversion is.
        /// </summary>
        public static int latitude_degree_to_lowrance_mercator_meter(double latitude) =>
            (int)Math.Round(EARTH_RADIUS * Math.Log(
                      Math.Tan((MathUtils.to_radians(latitude) + Math.PI / 2) / 2)));

        /// <summary>
        /// Longitude is a plain arc on the sphere, so an input of EARTH_RADIUS times pi/2 gives 90
        /// degrees.
        /// </summary>
        public static double lowrance_mercator_meter_to_longitude_degree(long longitude_mm) =>
            MathUtils.to_degrees(longitude_mm / EARTH_RADIUS);

        public static int longitude_degree_to_lowrance_mercator_meter(double longitude) =>
            (int)(Math.Round(MathUtils.to_radians(longitude) * EARTH_RADIUS));

        public static DateTimeOffset time_from_seconds_since_2000(int seconds) =>
            date_time_2000.AddSeconds(seconds);

        /// <summary>
        /// Fractions of a second are truncated.
        /// </summary>
        public static int seconds_since_2000(DateTimeOffset time) =>
            (int)(time - date_time_2000).TotalSeconds;

        /// <summary>
        /// Truncates toward zero, so 10 feet is 304.8 cm and becomes 304.
        /// </summary>
        public static int feet_to_cm(double depth_feet) => (int)(depth_feet * FEET_IN_CM);
        public static double cm_to_feet(int depth_cm) => depth_cm / FEET_IN_CM;

        public static double nautical_miles_to_metres(float miles) => UnitsConversion.nautical_miles_to_km(miles) * 1000;
        public static float metres_to_nautical_miles(double metres) =>
            (float) UnitsConversion.km_to_nautical_miles(metres / 1000);
        
        public static DateTimeOffset JulianDayMillisecondsToDateTimeOffset(int julianDay, 
                                                                           int milliseconds)
        {
            // Integer-only conversion of a Julian day number to a Gregorian date at midnight UTC;
            // every division truncates. Traced for 2451545: n is 68, i is 99 and j is 11, giving
            // day 1, month 1, year 2000.
            int l = julianDay + 68569;
            int n = 4 * l / 146097;
            l -= (146097 * n + 3) / 4;
            int i = 4000 * (l + 1) / 1461001;
            l = l - 1461 * i / 4 + 31;
            int j = 80 * l / 2447;
            int day = l - 2447 * j / 80;
            l = j / 11;
            int month = j + 2 - 12 * l;
            int year = 100 * (n - 49) + i + l;
            var dt = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero);
            return dt.AddMilliseconds(milliseconds);
        }

        public static int JulianDayFromDateTimeOffset(DateTimeOffset dateTime)
        {
            // Inverse of the conversion above. It relies on truncating division of negative
            // values: (Month - 14) / 12 is -1 for January and February and 0 otherwise. 2000-01-01
            // gives 2451545.
            var julian = (1461 * (dateTime.Year + 4800 + (dateTime.Month - 14) / 12)) / 4
                       + (367 * (dateTime.Month - 2 - 12 * ((dateTime.Month - 14) / 12))) / 12
                       - (3 * ((dateTime.Year + 4900 + (dateTime.Month - 14) / 12) / 100)) / 4
                       + dateTime.Day - 32075;
            return julian;
        }

        public static int JulianMillisecondsFromDateTimeOffset(DateTimeOffset dateTime)
        {
            // Milliseconds since midnight in the value's own offset, so 01:02:03.004 gives
            // 3723004.
            return (dateTime.Hour * 3600 + dateTime.Minute * 60 + dateTime.Second) * 1000
                 + dateTime.Millisecond;
        }

        public static DateTimeOffset time_from_julian_day_and_milliseconds(int julianDay,
                                                                           int milliseconds = 0)
        {
            // Treats julianDay minus 2440587.5 as days since the Unix epoch, so 2440588 gives
            // 1970-01-01 12:00 UTC. The cast to long truncates fractional seconds.
            return DateTimeOffset.FromUnixTimeSeconds((long)((julianDay - 2440587.5) * 86400.0))
                                 .AddMilliseconds(milliseconds);
        }
    }
}
