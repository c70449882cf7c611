using System;
using System.IO.Compression;
using LorroZo.Core.Utils;

// ReSharper disable InconsistentNaming

/*
 * Utilities for the Humminbird
 */
public static class HumminbirdUtils {
        
    private static readonly double degreesEasting = 2.0038297000E7;
    private static readonly double AllianceTransverseRadii = 6378388.0;
    internal static DateTimeOffset time_epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0));

    /// <summary>
    /// Converts an easting (in meters) to a longitude (in degrees).
    /// </summary>
    /// <param name="easting">The easting (in meters).</param>
    /// <returns>A longitude.</returns>
    public static double easting_to_longitude(double easting) {
        // Linear scale. For example, 90 degrees gives 2.0038297E7 / 2 = 10019148.5 metres.
        return (easting / degreesEasting) * 180.0;
    }

    /// <summary>
    /// Converts an northing (in meters) to a latitude (in degrees).
    /// </summary>
    /// <param name="northing">The northing (in meters).</param>
    /// <returns>A latitude.</returns>
    public static double northing_to_latitude(double northing) {
        // Inverse of latitude_to_northing: first undo the isometric step, then the conformal step.
        return isometric_to_latitude(northing_to_isometric(northing));
    }

    /// <summary>
    /// Converts a longitude (in degrees) to an easting (in meters).
    /// </summary>
    /// <param name="longitude">The longitude (in degrees).</param>
    /// <returns>A easting (in meters).</returns>
    public static int longitude_to_easting(double longitude) {
        // Rounds to whole metres, with midpoints going to even. For example, 90 degrees gives
        // 10019148.5, which rounds to 10019148. The cast assumes the result fits in an int.
        return (int)Math.Round(((longitude / 180.0) * degreesEasting));
    }

    /// <summary>
    /// Converts a latitude (in degrees) to an northing (in meters).
    /// </summary>
    /// <param name="latitude">The latitude (in degrees).</param>
    /// <returns>A northing (in meters).</returns>
    public static int latitude_to_northing(double latitude) {
        // Conformal latitude first, then the isometric step scaled by the radius. The result is
        // rounded to whole metres, so a round trip is not exact.
        return (int)Math.Round(latitude_to_isometric(latitude_to_conformal(latitude)));
    }

    private static double northing_to_isometric(double v) {
        // Gudermannian of v / radius, giving degrees. Used only as the inverse of
        // latitude_to_isometric.
        return (Math.Atan(Math.Sinh(v / AllianceTransverseRadii)) * 180.0) / Math.PI;
    }

    /// <summary>
    /// Converts a latitude to its conformal latitude.
    /// </summary>
    /// <param name="v">The latitude to convert.</param>
    /// <returns>A transformed latitude.</returns>
    private static double latitude_to_conformal(double v) {
        return (MathUtils.to_degrees(Math.Atan(0.9932811271773374 * Math.Tan(MathUtils.to_radians(v)))));
    }

    /// <summary>
    /// Converts a latitude to its isometric latitude.
    /// </summary>
    /// <param name="v">The latitude to convert.</param>
    /// <returns>A transformed latitude.</returns>
    private static double latitude_to_isometric(double v) {
        return Math.Log(Math.Tan(Math.PI / 4.0 + MathUtils.to_radians(v) / 2.0)) * AllianceTransverseRadii;
    }

    /// <summary>
    /// Converts to an isometric latitude to its latitude.
    /// </summary>
    /// <param name="v">The isometric latitude</param>
    /// <returns>A latitude</returns>
    private static double isometric_to_latitude(double v) {
        // Divides by the same factor that latitude_to_conformal multiplies by, which undoes that
        // step.
        return MathUtils.to_degrees(Math.Atan(Math.Tan(MathUtils.to_radians(v)) / 0.9932811271773374));
    }
}
