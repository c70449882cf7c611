/*
 * Converts between geographic degrees and pixel positions on a Web Mercator view.
 * ExtentToRenderCorners projects the north-west and south-east corners of an extent once. The
 * other two methods take those projected corners and the render size, and map linearly between
 * projected space and pixels in either direction. Points use X for longitude and Y for latitude.
 * Each projection call works on a small double array whose values are read back from the same
 * array afterwards.
 */
using System.Windows;
using LorroZo.Core.Geo;
using LorroZo.Core.Geo.Geometry;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter

{
    public class FastMercatorProjection
    {
        public static void ExtentToRenderCorners(GeographicExtent extent, out Point northWestRadians, out Point southEastRadians)
        {

            // Longitude comes before latitude in each pair. The first pair is the north-west
            // corner (minimum longitude, maximum latitude) and the second is the south-east
            // corner, so the call below projects two points.
            var transform_pts = new double[] { LorroZo.Core.Utils.MathUtils.to_radians(extent.MinLongitude), LorroZo.Core.Utils.MathUtils.to_radians(extent.MaxLatitude), LorroZo.Core.Utils.MathUtils.to_radians(extent.MaxLongitude), LorroZo.Core.Utils.MathUtils.to_radians(extent.MinLatitude) };

            LorroZo.Core.Geo.Projections.web_mercator_projection.TransformForward(transform_pts, 0, 2);

            northWestRadians = new Point { X = transform_pts[0], Y = transform_pts[1] };
            southEastRadians = new Point { X = transform_pts[2], Y = transform_pts[3] };

        }

        public static Point PositionToPixelLocation(Size renderSize, Point northWestRadians, Point southEastRadians, Point position)
        {
            var transform_pts = new double[] { LorroZo.Core.Utils.MathUtils.to_radians(position.X), LorroZo.Core.Utils.MathUtils.to_radians(position.Y) };

            LorroZo.Core.Geo.Projections.web_mercator_projection.TransformForward(transform_pts, 0, 1);

            // This interpolates linearly between the projected corners, and Y is flipped because
            // pixel rows grow downward. A point that projects onto the north-west corner gives (0,
            // 0), one onto the south-east corner gives (Width, Height), and one halfway across
            // gives X = Width / 2. When both corners share an X or a Y value, that axis yields 0
            // instead of dividing by zero.
            return new Point
            {
                X = southEastRadians.X == northWestRadians.X
                        ? 0
                        : (transform_pts[0] - northWestRadians.X) / (southEastRadians.X - northWestRadians.X) * renderSize.Width,
                Y = northWestRadians.Y == southEastRadians.Y
                        ? 0
                        : (1 - (transform_pts[1] - southEastRadians.Y) / (northWestRadians.Y - southEastRadians.Y)) * renderSize.Height,
            };
        }



        public static Point PixelLocationToPosition(Size renderSize, Point northWestRadians, Point southEastRadians, Point pixelLocation)
        {

            // Reverses the linear pixel mapping of PositionToPixelLocation to get projected
            // values, then inverse-projects them and converts back to degrees. For example, pixel
            // (0, 0) returns the north-west corner.
            var transform_pts = new double[]
            {
                (pixelLocation.X / renderSize.Width) * (southEastRadians.X - northWestRadians.X) + northWestRadians.X,
                (1 - pixelLocation.Y / renderSize.Height) * (northWestRadians.Y - southEastRadians.Y) + southEastRadians.Y,
            };

            LorroZo.Core.Geo.Projections.web_mercator_projection.TransformInverse(transform_pts, 0, 1);

            return new Point
            {
                X = LorroZo.Core.Utils.MathUtils.to_degrees(transform_pts[0]),
                Y = LorroZo.Core.Utils.MathUtils.to_degrees(transform_pts[1]),
            };
        }



    }
}
