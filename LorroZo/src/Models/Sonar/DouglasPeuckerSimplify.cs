/*
 * Simplifies a track with the Douglas–Peucker method. Each public overload projects latitude and
 * longitude to metres east and north of the first point, so the tolerance is in metres. It then
 * runs the private index routine, sorts the kept indexes and returns the original items at those
 * indexes, keeping their order. The sort is needed because the recursion appends indexes as it
 * splits segments, not in order.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using LorroZo.Core.Geo.Geometry;
	using LorroZo.Core.Geo.Operations;
	using MetrePoint = System.Windows.Point;

	internal class DouglasPeuckerSimplify
	{
		public static List<Point> DouglasPeuckerReduction(List<Point> Points, double tolerance)
		{
			if (Points == null || Points.Count == 0)
			{
				return new List<Point>();
			}

			Point origin = new Point(Points[0].Latitude, Points[0].Longitude);
			List<MetrePoint> metrePoints = new List<MetrePoint>();
			foreach (Point point in Points)
			{
				metrePoints.Add(point_to_meters(origin, point.Latitude, point.Longitude));
			}

			List<int> pointIndexesToKeep = DouglasPeuckerReduction(metrePoints, tolerance);
			pointIndexesToKeep.Sort();

			List<Point> result = new List<Point>();
			foreach (int index in pointIndexesToKeep)
			{
				result.Add(Points[index]);
			}
			return result;
		}

		public static List<SonarLogDataPoint> DouglasPeuckerReduction(List<SonarLogDataPoint> Points, double tolerance)
		{
			if (Points == null || Points.Count == 0)
			{
				return new List<SonarLogDataPoint>();
			}

			Point origin = new Point(Points[0].Latitude, Points[0].Longitude);
			List<MetrePoint> metrePoints = new List<MetrePoint>();
			foreach (SonarLogDataPoint point in Points)
			{
				metrePoints.Add(point_to_meters(origin, point.Latitude, point.Longitude));
			}

			List<int> pointIndexesToKeep = DouglasPeuckerReduction(metrePoints, tolerance);
			pointIndexesToKeep.Sort();

			List<SonarLogDataPoint> result = new List<SonarLogDataPoint>();
			foreach (int index in pointIndexesToKeep)
			{
				result.Add(Points[index]);
			}
			return result;
		}

		/// <summary>
		/// Lists under 10 points keep every index. Otherwise both end indexes are kept and the
		/// recursion adds interior ones.
		/// </summary>
		private static List<int> DouglasPeuckerReduction(List<MetrePoint> Points, double Tolerance)
		{
			if (Points == null || Points.Count < 10)
			{
				return Enumerable.Range(0, Points.Count).ToList();
			}

			int firstPoint = 0;
			int lastPoint = Points.Count - 1;
			List<int> pointIndexsToKeep = new List<int> { firstPoint, lastPoint };
			DouglasPeuckerReduction(Points, firstPoint, lastPoint, Tolerance, ref pointIndexsToKeep);
			return pointIndexsToKeep;
		}

		private static MetrePoint point_to_meters(Point origin, double latitude, double longitude)
		{
			return new MetrePoint
			{
				X = DistanceCalculations.distance_from_origin_x_metres(origin, longitude),
				Y = DistanceCalculations.distance_from_origin_y_metres(origin, latitude)
			};
		}

		/// <summary>
		/// Finds the point farthest from the chord between firstPoint and lastPoint. If that point
		/// is more than tolerance away, it is kept and both halves are searched the same way.
		/// Because maxDistance starts at 0 and only a strictly larger distance is taken, the chosen
		/// index lies strictly inside the segment, so each kept index is added once.
		/// </summary>
		private static void DouglasPeuckerReduction(List<MetrePoint> points, int firstPoint, int lastPoint, double tolerance, ref List<int> pointIndexsToKeep)
		{
			double maxDistance = 0d;
			int indexFarthest = 0;

			for (int index = firstPoint; index < lastPoint; index++)
			{
				double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);
				if (distance > maxDistance)
				{
					maxDistance = distance;
					indexFarthest = index;
				}
			}

			if (maxDistance > tolerance && indexFarthest != 0)
			{
				pointIndexsToKeep.Add(indexFarthest);
				DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
				DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
			}
		}

		/// <summary>
		/// The shoelace formula gives the triangle's area, and twice the area over the base length
		/// is its height above the line. For (0,0), (4,0) and (2,3) the area is 6 and the base 4,
		/// giving 3. When the two line points coincide, the result is the straight distance
		/// instead.
		/// </summary>
		public static double PerpendicularDistance(MetrePoint Point1, MetrePoint Point2, MetrePoint Point)
		{
			if (Point1 == Point2)
			{
				return Math.Sqrt((Point1.X - Point.X) * (Point1.X - Point.X) + (Point1.Y - Point.Y) * (Point1.Y - Point.Y));
			}

			double area = Math.Abs(0.5 * (Point1.X * Point2.Y + Point2.X * Point.Y + Point.X * Point1.Y - Point2.X * Point1.Y - Point.X * Point2.Y - Point1.X * Point.Y));
			double bottom = Math.Sqrt((Point1.X - Point2.X) * (Point1.X - Point2.X) + (Point1.Y - Point2.Y) * (Point1.Y - Point2.Y));
			return area / bottom * 2d;
		}
	}
}
