/*
 * Fits a smooth curve through a sonar track and gives the position and direction of travel at any
 * time. Construction smooths the logged points, thins them with a Douglas-Peucker pass at
 * tolerance 1.5, then fits cubic Bezier control points with 0.3 smoothing. One segment joins each
 * pair of consecutive kept points and is stored under the start point's time. Queries find the
 * kept points bracketing a time and evaluate that segment at the fraction of time elapsed. The
 * curve code uses X as longitude and Y as latitude, and results are swapped back to latitude and
 * longitude.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;

namespace LorroZo.Models.Sonar.Metrics
{
    internal class TrackMetricsPositionsBezier : ITrackMetricsPositionProvider, ITrackMetricsHeadingsProvider
    {
        /// <summary>
        /// Segment i spans kept points i and i+1, so this list has one fewer entry than
        /// _simplifiedPositions, and both are indexed by the same pointOneIdx.
        /// </summary>
        private MetricsList<System.Windows.Vector[]> _bezierMetrics; //Vector[] is {p1, c1, c2, p2} for a bezier
        private MetricsList<Point> _simplifiedPositions;

        internal TrackMetricsPositionsBezier(List<SonarLogDataPoint> trackPoints)
        {
            _bezierMetrics = new MetricsList<System.Windows.Vector[]>();
            _simplifiedPositions = new MetricsList<Point>();

            // With null input only the empty position and segment lists exist.
            if (trackPoints != null)
                PopulateBezier(trackPoints);

        }

        private void PopulateBezier(List<SonarLogDataPoint> originalTrackPoints)
        {
            _simplifiedPositions = new MetricsList<Core.Geo.Geometry.Point>();
            _bezierMetrics = new MetricsList<System.Windows.Vector[]>();

            var smoothedTrackPoints = PathSmoothing.DoSmoothing(originalTrackPoints, 0.3);
            var simplifiedTrackpoints = DouglasPeuckerSimplify.DouglasPeuckerReduction(smoothedTrackPoints, 1.5);

            // The curve code works in X/Y, so longitude becomes X and latitude becomes Y.
            var Points = simplifiedTrackpoints.Select(t => new System.Windows.Point(t.Longitude, t.Latitude)).ToList();
            var SmoothBezier = new BezierPath();
            List<System.Windows.Point> ctlPath1, ctlPath2;
            SmoothBezier.Interpolate(Points, 0.3, out ctlPath1, out ctlPath2);

            for (var i = 0; i < simplifiedTrackpoints.Count; i++)
            {
                // Point takes (Y, X), that is, latitude then longitude.
                _simplifiedPositions.Add(new MetricPoint<Point>(simplifiedTrackpoints[i].TimeOffsetMs, new Point(Points[i].Y, Points[i].X)));
                // The last kept point starts no segment, since it has no successor.
                if (i < simplifiedTrackpoints.Count - 1)
                {
                    _bezierMetrics.Add(new MetricPoint<System.Windows.Vector[]>(simplifiedTrackpoints[i].TimeOffsetMs, BezierPath.CalculateBeziearMetrics(Points[i], ctlPath1[i], ctlPath2[i], Points[i + 1])));
                }
            }

        }

        public Point PositionAtTime(int timeMs)
        {
            MetricPoint<Point> pointOne;
            MetricPoint<Point> pointTwo;
            int pointOneIdx;
            var rtn = _simplifiedPositions.PointsForTime(timeMs, out pointOne, out pointTwo, out pointOneIdx);
            switch (rtn)
            {
                case 1:
                    {
                        // Outside the range, or exactly on a kept point, that kept position is
                        // returned as is, with no extrapolation.
                        return new Point(pointOne.Value.Latitude, pointOne.Value.Longitude);
                    }
                case 2:
                    {
                        // This is the fraction of the way through the segment: between kept points
                        // at 1000 and 3000 ms, time 1500 gives 0.25.
                        var time = (double)(timeMs - pointOne.TimeMs) / (pointTwo.TimeMs - pointOne.TimeMs); ;
                        var bezierPoint = BezierPath.CalculateBezierPoint(time, _bezierMetrics.At(pointOneIdx).Value);
                        return new Point(bezierPoint.Y, bezierPoint.X);
                    }
                default:
                    // An empty track reports (0, 0).
                    return new Point(0, 0);
            }
        }

        public double CogAtTime(int timeMs)
        {
            return HeadingAtTime(timeMs);
        }

        public double HeadingAtTime(int timeMs)
        {
            // With fewer than two kept points there are no segments, and the heading is 0.
            if (_bezierMetrics.Count > 0)
            {
                MetricPoint<Point> pointOne;
                MetricPoint<Point> pointTwo;
                int pointOneIdx;
                var rtn = _simplifiedPositions.PointsForTime(timeMs, out pointOne, out pointTwo, out pointOneIdx);
                switch (rtn)
                {
                    case 1:
                        {
                            // Index 0 uses the start tangent of segment 0 at t = 0. Any other
                            // index uses the end tangent of the segment ending at that point, so
                            // pointOneIdx 3 reads segment 2 at t = 1.
                            var bTangent = BezierPath.CalculateBezierTangent(pointOneIdx == 0 ? 0 : 1, _bezierMetrics.At(pointOneIdx == 0 ? 0 : pointOneIdx - 1).Value);
                            var bPoint = BezierPath.CalculateBezierPoint(pointOneIdx == 0 ? 0 : 1, _bezierMetrics.At(pointOneIdx == 0 ? 0 : pointOneIdx - 1).Value);
                            // Stepping one tangent length from the curve point gives a second
                            // point; the bearing between the two is the direction of travel, with
                            // Y passed as latitude and X as longitude.
                            var tPoint = bPoint + bTangent;
                            return DistanceCalculations.bearing_point_to_point_degrees(bPoint.Y, bPoint.X, tPoint.Y, tPoint.X);
                        }
                    case 2:
                        {
                            var time = (double)(timeMs - pointOne.TimeMs) / (pointTwo.TimeMs - pointOne.TimeMs); ;
                            var bTangent = BezierPath.CalculateBezierTangent(time, _bezierMetrics.At(pointOneIdx).Value);
                            var bPoint = BezierPath.CalculateBezierPoint(time, _bezierMetrics.At(pointOneIdx).Value);
                            var tPoint = bPoint + bTangent;
                            return DistanceCalculations.bearing_point_to_point_degrees(bPoint.Y, bPoint.X, tPoint.Y, tPoint.X); 
                        }
                }
            }

            return 0;
        }

        public IEnumerator<MetricPoint<Point>> GetEnumerator()
        {
            // Enumeration yields only the thinned kept points, so speeds built by walking this
            // provider use those points rather than the original log.
            return _simplifiedPositions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
