/*
 * Declares a source of track positions, looked up by millisecond time or enumerated as metric
 * points.
 */
using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;

namespace LorroZo.Models.Sonar.Metrics
{
    public interface ITrackMetricsPositionProvider : IEnumerable<MetricPoint<Point>>
    {
        Point PositionAtTime(int timeMs);
    }
}
