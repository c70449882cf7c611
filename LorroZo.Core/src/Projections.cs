using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace LorroZo.Core.Geo.Projections
{
    /// <summary>
    /// Converts projected coordinates of an EPSG system to WGS84 longitude/latitude through ProjNET.
    /// Supported: 4326 (no change), 3857/900913/3785 (web mercator), 32601-32660 and 32701-32760 (WGS84 UTM).
    /// </summary>
    public class ProjectWGS84
    {
        private readonly MathTransform _transform;

        public ProjectWGS84(int epsgCode)
        {
            if (epsgCode == 4326) return;
            CoordinateSystem source;
            if (epsgCode == 3857 || epsgCode == 900913 || epsgCode == 3785)
                source = ProjectedCoordinateSystem.WebMercator;
            else if (epsgCode > 32600 && epsgCode <= 32660)
                source = ProjectedCoordinateSystem.WGS84_UTM(epsgCode - 32600, true);
            else if (epsgCode > 32700 && epsgCode <= 32760)
                source = ProjectedCoordinateSystem.WGS84_UTM(epsgCode - 32700, false);
            else
                throw new NotSupportedException($"EPSG:{epsgCode} is not supported.");
            _transform = new CoordinateTransformationFactory()
                .CreateFromCoordinateSystems(source, GeographicCoordinateSystem.WGS84).MathTransform;
        }

        /// <summary>xy holds interleaved x (easting / longitude) and y (northing / latitude), replaced in place.</summary>
        public void ProjectToWGS84(double[] xy, int numPoints)
        {
            if (_transform == null) return;
            for (var i = 0; i < numPoints; i++)
                _transform.Transform(ref xy[2 * i], ref xy[2 * i + 1]);
        }
    }

    /// <summary>
    /// Spherical (web) mercator on the unit sphere, all in radians: x = longitude,
    /// y = ln(tan(pi/4 + latitude/2)). Latitudes are clamped to the web mercator limit of about 85.05°.
    /// </summary>
    public static class web_mercator_projection
    {
        private const double MaxLatitudeRadians = 1.4844222297453324; // 85.0511287798°

        public static void TransformForward(double[] xy, int startIndex, int numPoints)
        {
            for (var i = startIndex * 2; i < (startIndex + numPoints) * 2; i += 2)
            {
                var latitude = Math.Max(-MaxLatitudeRadians, Math.Min(MaxLatitudeRadians, xy[i + 1]));
                xy[i + 1] = Math.Log(Math.Tan(Math.PI / 4 + latitude / 2));
            }
        }

        public static void TransformInverse(double[] xy, int startIndex, int numPoints)
        {
            for (var i = startIndex * 2; i < (startIndex + numPoints) * 2; i += 2)
                xy[i + 1] = 2 * Math.Atan(Math.Exp(xy[i + 1])) - Math.PI / 2;
        }
    }
}
