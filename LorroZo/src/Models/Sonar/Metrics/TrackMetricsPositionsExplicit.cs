/*
 * Gives the position at any time by straight-line interpolation of latitude and longitude between
 * logged points. Outside the logged range it holds the nearest point. Enumeration yields every
 * logged point in log order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;

namespace LorroZo.Models.Sonar.Metrics
{
    internal class TrackMetricsPositionsExplicit : ITrackMetricsPositionProvider
    {
        private readonly MetricsList<Core.Geo.Geometry.Point> _positions;
        internal TrackMetricsPositionsExplicit(List<SonarLogDataPoint> trackPoints)
        {
            // Points keep log order, which PointsForTime assumes is ascending in time.
            _positions = new MetricsList<Point>(trackPoints.Select(p => new MetricPoint<Point>(p.TimeOffsetMs, new Point(p.Latitude, p.Longitude))));
        }

        public Point PositionAtTime(int timeMs)
        {
            MetricPoint<Point> pointOne;
            MetricPoint<Point> pointTwo;
            var rtn = _positions.PointsForTime(timeMs, out pointOne, out pointTwo, out _);
            switch (rtn)
            {
                case 1:
                    {
                        return new Point(pointOne.Value.Latitude, pointOne.Value.Longitude);
                    }
                case 2:
                    {
                        // With points at 0 and 2000 ms, time 500 gives 0.25, so latitude and
                        // longitude each move a quarter of the way.
                        var time = (double)(timeMs - pointOne.TimeMs) / (pointTwo.TimeMs - pointOne.TimeMs);
                        var lng = pointOne.Value.Longitude + ((pointTwo.Value.Longitude - pointOne.Value.Longitude) * time);
                        var lat = pointOne.Value.Latitude + ((pointTwo.Value.Latitude - pointOne.Value.Latitude) * time);
                        return new Point(lat, lng);
                    }
                default:
                    // An empty track throws here, whereas the curve-fitted provider returns (0,
                    // 0).
                    throw new System.Exception("no points found");
            }
        }

        public IEnumerator<MetricPoint<Point>> GetEnumerator()
        {
            return _positions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
