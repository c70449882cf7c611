/*
 * Gives spherical-earth distances, bearings and destination points, and a local flat-metre
 * approximation. Douglas-Peucker simplification works in that flat-metre frame. Point-in-polygon
 * and segment-crossing tests run in the plane, with longitude as x and latitude as y. Cubic Bezier
 * helpers come last. PolyLineSimplification works in metres through distance_from_origin_x/y, and
 * PolyLineIntersection builds on PolygonOperations.PointInPolygon. No state is shared; every
 * member except BezierPath.Interpolate is static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using WPoint = System.Windows.Point;
using WVector = System.Windows.Vector;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace LorroZo.Core.Geo.Operations
{
    /// <summary>Distances and bearings on a spherical earth (great circle / haversine).</summary>
    public static class DistanceCalculations
    {
        /// <summary>
        /// One mean radius for the whole sphere; every metre result in this class scales in step
        /// with it.
        /// </summary>
        public const double EarthRadiusMetres = 6371000.0;

        /// <summary>
        /// Haversine form. Rounding can push sqrt(a) just above 1, and Asin would then return NaN;
        /// Math.Min caps it at 1. Example: points one degree of latitude apart give 6371000 × π/180
        /// ≈ 111,195 m.
        /// </summary>
        public static double distance_point_to_point_metres(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = (lat2 - lat1).to_radians();
            var dLon = (lon2 - lon1).to_radians();
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(lat1.to_radians()) * Math.Cos(lat2.to_radians()) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadiusMetres * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        public static double DistancePointToPointMetres(this IPoint a, IPoint b) =>
            distance_point_to_point_metres(a.Latitude, a.Longitude, b.Latitude, b.Longitude);

        /// <summary>Sum of the legs between consecutive points; 0 for fewer than two points.</summary>
        public static double DistanceForPath(IEnumerable<IPoint> points)
        {
            // Zero for an empty or one-point path; for three points 1 km apart in a line it
            // returns 2000.
            double total = 0;
            IPoint previous = null;
            foreach (var point in points)
            {
                if (previous != null) total += previous.DistancePointToPointMetres(point);
                previous = point;
            }
            return total;
        }

        /// <summary>Initial great-circle bearing in degrees, 0 = north, clockwise, in [0, 360).</summary>
        public static double bearing_point_to_point_degrees(double lat1, double lon1, double lat2, double lon2)
        {
            var phi1 = lat1.to_radians();
            var phi2 = lat2.to_radians();
            var dLon = (lon2 - lon1).to_radians();
            var y = Math.Sin(dLon) * Math.Cos(phi2);
            var x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLon);
            // Atan2 gives -180..180 degrees; adding 360 and then taking % 360 maps this into [0,
            // 360), e.g. due west, -90, becomes 270.
            return (Math.Atan2(y, x).to_degrees() + 360.0) % 360.0;
        }

        /// <summary>Destination along a great circle from origin; bearing in radians clockwise from north.</summary>
        public static Point PositionAtDistanceAndBearing(IPoint origin, double distanceMetres, double bearingRadians)
        {
            // Angular distance in radians, e.g. 111,195 m ≈ 0.01745 rad, which is one degree.
            var delta = distanceMetres / EarthRadiusMetres;
            var phi1 = origin.Latitude.to_radians();
            var lambda1 = origin.Longitude.to_radians();
            var phi2 = Math.Asin(Math.Sin(phi1) * Math.Cos(delta) + Math.Cos(phi1) * Math.Sin(delta) * Math.Cos(bearingRadians));
            var lambda2 = lambda1 + Math.Atan2(Math.Sin(bearingRadians) * Math.Sin(delta) * Math.Cos(phi1),
                                               Math.Cos(delta) - Math.Sin(phi1) * Math.Sin(phi2));
            // Wraps longitude into [-180, 180). Example: 190 becomes (190 + 540) % 360 - 180 =
            // -170. Adding 540 keeps the operand positive, since the raw value stays within
            // -360..360.
            var longitude = (lambda2.to_degrees() + 540.0) % 360.0 - 180.0;
            return new Point(phi2.to_degrees(), longitude);
        }

        /// <summary>Signed east-west distance from origin to the longitude, measured at the origin's latitude.</summary>
        public static double distance_from_origin_x_metres(Point origin, double longitude) =>
            (longitude - origin.Longitude).to_radians() * EarthRadiusMetres * Math.Cos(origin.Latitude.to_radians());

        /// <summary>Signed north-south distance from origin to the latitude.</summary>
        public static double distance_from_origin_y_metres(Point origin, double latitude) =>
            (latitude - origin.Latitude).to_radians() * EarthRadiusMetres;

        /// <summary>
        /// The inverse of distance_from_origin_y_metres: 111,195 m north adds about one degree.
        /// </summary>
        public static double latitude_at_distance_from_origin_metres(Point origin, double metres) =>
            origin.Latitude + (metres / EarthRadiusMetres).to_degrees();

        /// <summary>
        /// The inverse of distance_from_origin_x_metres, at the origin's latitude. At 60° the
        /// cosine is 0.5, so the same metres give twice the degrees, and the result grows without
        /// bound near the poles.
        /// </summary>
        public static double longitude_at_distance_from_origin_metres(Point origin, double metres) =>
            origin.Longitude + (metres / (EarthRadiusMetres * Math.Cos(origin.Latitude.to_radians()))).to_degrees();
    }

    /// <summary>Douglas-Peucker simplification with a tolerance in metres; the kept points are the originals.</summary>
    public static class PolyLineSimplification
    {
        public static PolyLine SimplifyPolyLine(PolyLine polyLine, double toleranceMetres)
        {
            // Read into a list once. With fewer than three points there is no interior point to
            // drop, so a copy comes back.
            var points = polyLine.ToList();
            if (points.Count < 3) return new PolyLine(points);

            // Works in a flat metre frame centred on the first point, with the east-west scale
            // fixed at that point's latitude.
            var origin = new Point(points[0].Latitude, points[0].Longitude);
            var xy = points.Select(p => new WPoint(DistanceCalculations.distance_from_origin_x_metres(origin, p.Longitude),
                                                   DistanceCalculations.distance_from_origin_y_metres(origin, p.Latitude))).ToArray();
            var keep = new bool[points.Count];
            // Endpoints are always kept; only interior points can be dropped.
            keep[0] = keep[points.Count - 1] = true;
            // Ranges wait on an explicit stack instead of recursion, so long lines don't deepen
            // the call stack.
            var ranges = new Stack<Tuple<int, int>>();
            ranges.Push(Tuple.Create(0, points.Count - 1));
            while (ranges.Count > 0)
            {
                var range = ranges.Pop();
                int first = range.Item1, last = range.Item2, furthest = -1;
                // Starting at the tolerance means only a point strictly farther than it can be
                // picked. With tolerance 0, exactly collinear points are still dropped.
                double maxDistance = toleranceMetres;
                for (var i = first + 1; i < last; i++)
                {
                    var d = DistanceToSegment(xy[i], xy[first], xy[last]);
                    if (d > maxDistance) { maxDistance = d; furthest = i; }
                }
                // No point lies beyond the tolerance, so every interior point of this range stays
                // dropped.
                if (furthest < 0) continue;
                keep[furthest] = true;
                // The furthest point ends one half and starts the other, so both halves keep it.
                ranges.Push(Tuple.Create(first, furthest));
                ranges.Push(Tuple.Create(furthest, last));
            }
            // The indexed Where keeps the original order and the original IPoint objects.
            return new PolyLine(points.Where((p, i) => keep[i]));
        }

        internal static double DistanceToSegment(WPoint p, WPoint a, WPoint b)
        {
            var ab = b - a;
            var lengthSquared = ab.LengthSquared;
            // t is the projection of p onto the line through a and b, clamped to [0, 1], so the
            // distance is to the nearest point of the segment, not of the whole line. When a and b
            // coincide, as at the two ends of a closed ring, it falls back to the distance to a.
            var t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, WVector.Multiply(p - a, ab) / lengthSquared));
            // Example: p(5,3), a(0,0), b(10,0) give t = 50/100 = 0.5, nearest point (5,0),
            // distance 3. For p(15,0), t = 1.5 is clamped to 1, giving distance 5.
            return (p - (a + t * ab)).Length;
        }
    }

    /// <summary>Point-in-polygon by ray casting in the longitude/latitude plane; holes are excluded.</summary>
    public static class PolygonOperations
    {
        public static bool PointInPolygon(IPoint point, Polygon polygon)
        {
            if (point == null || polygon?.Shell == null || !InRing(point.Longitude, point.Latitude, polygon.Shell.ToList()))
                return false;
            // A point that lies in any hole counts as outside.
            return !polygon.Holes.Any(hole => InRing(point.Longitude, point.Latitude, hole.ToList()));
        }

        /// <summary>
        /// Even-odd rule, where j trails i so the last-to-first edge closes the ring. Horizontal
        /// edges fail the straddle test, so yj - yi is never zero in the division. An empty ring
        /// gives false.
        /// </summary>
        internal static bool InRing(double x, double y, IList<IPoint> ring)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double xi = ring[i].Longitude, yi = ring[i].Latitude, xj = ring[j].Longitude, yj = ring[j].Latitude;
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }
    }

    public static class PolyLineIntersection
    {
        /// <summary>True when a vertex lies inside the polygon or a segment crosses one of its rings.</summary>
        public static bool PolyLineIntersectsPolygon(PolyLine polyLine, Polygon polygon)
        {
            // A null line, polygon or shell gives false.
            if (polyLine == null || polygon?.Shell == null) return false;
            var line = polyLine.ToList();
            // The vertex test finds a line lying wholly in the shell. The edge loop then finds
            // lines that cross the shell, or any hole edge, with no vertex inside.
            if (line.Any(p => PolygonOperations.PointInPolygon(p, polygon))) return true;
            foreach (var ring in new[] { polygon.Shell }.Concat(polygon.Holes).Select(r => r.ToList()))
                for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                    for (var k = 0; k + 1 < line.Count; k++)
                        if (SegmentsIntersect(line[k], line[k + 1], ring[j], ring[i])) return true;
            return false;
        }

        private static bool SegmentsIntersect(IPoint p1, IPoint p2, IPoint q1, IPoint q2)
        {
            // d1 and d2 are the sides of p1 and p2 relative to q, and d3 and d4 the same for q
            // against p. A zero counts as touching, so shared endpoints and collinear overlaps
            // return true. The bounding-box terms reject collinear segments that don't meet:
            // (0,0)-(1,0) against (2,0)-(3,0) gives all d = 0, but 2 > 1 fails.
            double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            return ((d1 > 0) != (d2 > 0) || d1 == 0 || d2 == 0) && ((d3 > 0) != (d4 > 0) || d3 == 0 || d4 == 0) &&
                   Math.Min(p1.Longitude, p2.Longitude) <= Math.Max(q1.Longitude, q2.Longitude) &&
                   Math.Min(q1.Longitude, q2.Longitude) <= Math.Max(p1.Longitude, p2.Longitude) &&
                   Math.Min(p1.Latitude, p2.Latitude) <= Math.Max(q1.Latitude, q2.Latitude) &&
                   Math.Min(q1.Latitude, q2.Latitude) <= Math.Max(p1.Latitude, p2.Latitude);
        }

        /// <summary>
        /// The z part of (b−a)×(c−a), with longitude as x and latitude as y: positive when c lies
        /// left of the direction a→b.
        /// </summary>
        private static double Cross(IPoint a, IPoint b, IPoint c) =>
            (b.Longitude - a.Longitude) * (c.Latitude - a.Latitude) - (b.Latitude - a.Latitude) * (c.Longitude - a.Longitude);
    }

    /// <summary>
    /// A smooth cubic Bezier path through a list of points: each point's tangent follows the
    /// direction from its neighbour before to its neighbour after, and the control points sit along
    /// that tangent at scale times the segment length.
    /// </summary>
    public class BezierPath
    {
        /// <summary>firstControlPoints[i] and secondControlPoints[i] shape the segment from points[i] to points[i + 1].</summary>
        public void Interpolate(List<WPoint> points, double scale, out List<WPoint> firstControlPoints, out List<WPoint> secondControlPoints)
        {
            firstControlPoints = new List<WPoint>();
            secondControlPoints = new List<WPoint>();
            // With fewer than two points, both output lists stay empty.
            var n = points.Count;
            var tangents = new WVector[n];
            for (var i = 0; i < n; i++)
            {
                // End points use a one-sided difference: the first tangent points toward
                // points[1], the last one away from points[n-2]. A zero-length tangent is left as
                // is, which puts that point's control points on the point itself.
                var tangent = points[Math.Min(i + 1, n - 1)] - points[Math.Max(i - 1, 0)];
                if (tangent.Length > 0) tangent.Normalize();
                tangents[i] = tangent;
            }
            for (var i = 0; i + 1 < n; i++)
            {
                // Control distance grows with the segment, e.g. length 10 and scale 0.25 place
                // each control 2.5 along its tangent; scale 0 puts the controls on the endpoints,
                // making straight segments.
                var length = (points[i + 1] - points[i]).Length * scale;
                firstControlPoints.Add(points[i] + tangents[i] * length);
                secondControlPoints.Add(points[i + 1] - tangents[i + 1] * length);
            }
        }

        /// <summary>Polynomial coefficients {a, b, c, d} with B(t) = a t³ + b t² + c t + d.</summary>
        public static WVector[] CalculateBeziearMetrics(WPoint p1, WPoint c1, WPoint c2, WPoint p2)
        {
            WVector v0 = (WVector)p1, v1 = (WVector)c1, v2 = (WVector)c2, v3 = (WVector)p2;
            // Expanding (1−t)³p1 + 3(1−t)²t·c1 + 3(1−t)t²·c2 + t³p2 gives these terms, so t = 0
            // yields p1 and t = 1 sums to p2.
            return new[] { v3 - 3 * v2 + 3 * v1 - v0, 3 * v2 - 6 * v1 + 3 * v0, 3 * (v1 - v0), v0 };
        }

        /// <summary>
        /// Horner's form of the cubic; t from 0 to 1 runs from p1 to p2.
        /// </summary>
        public static WPoint CalculateBezierPoint(double t, WVector[] metrics) =>
            (WPoint)(((metrics[0] * t + metrics[1]) * t + metrics[2]) * t + metrics[3]);

        /// <summary>The derivative dB/dt at t.</summary>
        public static WVector CalculateBezierTangent(double t, WVector[] metrics) =>
            (3 * t * t) * metrics[0] + (2 * t) * metrics[1] + metrics[2];
    }
}
