/*
 * Re-places each track point in turn, working from the previous smoothed point. The step length to
 * the raw point is kept, while the heading turns only part of the way toward the average bearing
 * of the next raw points. That heading carries over from one point to the next. Null lists, and
 * lists under 10 points, come back as the same list.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using LorroZo.Core.Geo.Geometry;
	using LorroZo.Core.Geo.Operations;
	using System.Runtime;
	using LorroZo.Core.Utils;

	internal class PathSmoothing
	{
		protected const double INIT_CORR_FACTOR = 0.2;
		protected const int MAX_NUM_CORR_LOOPS = 7;
		protected const int NUM_LOOKAHEAD_POINTS = 3;

		public static List<SonarLogDataPoint> DoSmoothing(List<SonarLogDataPoint> Points, double Tolerance)
		{
			if (Points == null || Points.Count < 10)
			{
				return Points;
			}

			List<SonarLogDataPoint> smoothedPoints = new List<SonarLogDataPoint>();
			DoSmoothing(Points, Tolerance, ref smoothedPoints);
			return smoothedPoints;
		}

		protected static void DoSmoothing(List<SonarLogDataPoint> points, double Tolerance, ref List<SonarLogDataPoint> smoothedPoints)
		{
			double currentBearing = -1d;
			smoothedPoints.Add(new SonarLogDataPoint(points[0]));
			SonarLogDataPoint previousPoint = points[0];

			for (int i = 1; i < points.Count; i++)
			{
				SonarLogDataPoint currentPoint = new SonarLogDataPoint(points[i]);
				double averageBearing = 0d;
				double firstBearing = -1d;
				int bearingCount = 0;

				// Averages bearings from the previous smoothed point to up to three raw points. A
				// bearing on the far side of north from the first one is shifted by 360, so 10 and
				// 350 average to 0 rather than 180.
				for (int lookahead = 0; lookahead < NUM_LOOKAHEAD_POINTS && i + lookahead < points.Count; lookahead++)
				{
					double bearing = DistanceCalculations.bearing_point_to_point_degrees(previousPoint.Latitude, previousPoint.Longitude, points[i + lookahead].Latitude, points[i + lookahead].Longitude);
					if (firstBearing == -1d)
					{
						firstBearing = bearing;
					}
					else if (firstBearing < 90d && bearing > 270d)
					{
						averageBearing -= 360d;
					}
					else if (firstBearing > 270d && bearing < 90d)
					{
						averageBearing += 360d;
					}
					averageBearing += bearing;
					bearingCount++;
				}

				averageBearing /= bearingCount;
				averageBearing += 360d;
				averageBearing %= 360d;

				if (currentBearing == -1d)
				{
					currentBearing = averageBearing;
				}

				double distance = DistanceCalculations.DistancePointToPointMetres(previousPoint, currentPoint);
				double bearingDifference = averageBearing - currentBearing;
				// Folds the turn into -180..180 so it goes the short way round: current 350 and
				// target 10 give -340, then 20.
				if (Math.Abs(bearingDifference) > 180d)
				{
					if (bearingDifference > 0d)
					{
						bearingDifference -= 360d;
					}
					else
					{
						bearingDifference = 360d + bearingDifference;
					}
				}

				double correctionFactor = INIT_CORR_FACTOR;
				double error = 999d;
				int loopCount = 0;
				Point correctedPosition = null;

				// Each pass adds another fraction of the same bearingDifference, 0.2 first and
				// then 0.1. Passes stop once the new position lies within Tolerance metres of the
				// raw point. Seven passes turn the heading by at most 0.8 of the difference.
				while (error > Tolerance && loopCount < MAX_NUM_CORR_LOOPS)
				{
					currentBearing = (currentBearing + correctionFactor * bearingDifference + 360d) % 360d;
					correctedPosition = DistanceCalculations.PositionAtDistanceAndBearing(previousPoint, distance, MathUtils.to_radians(currentBearing));
					loopCount++;
					error = DistanceCalculations.DistancePointToPointMetres(currentPoint, correctedPosition);
					correctionFactor = 0.1;
				}

				// Hardness readings are not carried over; the smoothed point gets an empty set.
				SonarLogDataPoint smoothedPoint = new SonarLogDataPoint(correctedPosition.Latitude, correctedPosition.Longitude, currentPoint.DepthCm, currentPoint.TimeOffsetMs, currentPoint.Heading, null);
				smoothedPoints.Add(smoothedPoint);
				previousPoint = smoothedPoint;
			}
		}
	}
}
