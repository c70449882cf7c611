/*
 * Formats one southern latitude and one western longitude in each display setting through
 * GPSCoordinateConverter and parses the text back. It also checks that out-of-range or empty
 * latitude text parses to null.
 */
using LorroZo.Core.Geo.Display;
using Xunit;

namespace LorroZo.Tests
{
    /// <summary>
    /// The waypoint edit dialog shows coordinates through GPSCoordinateConverter and reads the
    /// edited text back through it.
    /// </summary>
    public class CoordinateTests
    {
        /// <summary>
        /// Worked example for -12.345678: 0.345678 × 60 = 20.74068 minutes, shown as 20.741;
        /// 0.74068 × 60 ≈ 44.4 seconds, shown as 44.
        /// </summary>
        [Theory]
        [InlineData(eGPSDisplaySetting.DecimalDegrees, "S012.345678", "W004.500000")]
        [InlineData(eGPSDisplaySetting.DegreesDecimalMinutes, "S012.20.741", "W004.30.000")]
        [InlineData(eGPSDisplaySetting.DegreesMinutesSeconds, "S012.20.44", "W004.30.00")]
        public void CoordinatesFormatAndReadBack(eGPSDisplaySetting setting, string latitudeText, string longitudeText)
        {
            Assert.Equal(latitudeText, GPSCoordinateConverter.DecimalLatitudeToString(-12.345678, setting));
            Assert.Equal(longitudeText, GPSCoordinateConverter.DecimalLongitudeToString(-4.5, setting));
            // Whole seconds give 12°20'44" ≈ 12.345556, so latitude matches only to 3 places; 4.5
            // is exact in every setting.
            Assert.Equal(-12.345678, GPSCoordinateConverter.StringToDecimalLatitude(latitudeText, setting).Value, 3);
            Assert.Equal(-4.5, GPSCoordinateConverter.StringToDecimalLongitude(longitudeText, setting).Value, 6);
        }

        /// <summary>
        /// 91 degrees exceeds the latitude range, and 61 minutes exceeds a degree.
        /// </summary>
        [Theory]
        [InlineData("N091.000000", eGPSDisplaySetting.DecimalDegrees)]
        [InlineData("N012.61.000", eGPSDisplaySetting.DegreesDecimalMinutes)]
        [InlineData("", eGPSDisplaySetting.DecimalDegrees)]
        public void InvalidCoordinateTextReadsAsNothing(string text, eGPSDisplaySetting setting)
        {
            Assert.Null(GPSCoordinateConverter.StringToDecimalLatitude(text, setting));
        }
    }
}
