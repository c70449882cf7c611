/*
 * Builds per-time lookups of depth, speed, position and heading for one sonar track from its
 * logged data points. The constructor builds both a straight-line and a curve-fitted position
 * provider and picks one as Positions. It then derives speeds from the chosen provider, so speed
 * depends on the explicitPositions flag. Depth and speed queries interpolate linearly between
 * samples. Course over ground always comes from the curve-fitted provider, whichever provider
 * Positions is.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;

namespace LorroZo.Models.Sonar.Metrics
{
    public class TrackMetrics
    {
        private readonly MetricListDouble _depths;
        private readonly MetricListDouble _speeds;
        private readonly TrackMetricsPositionsExplicit _explicitPositions;
        private readonly TrackMetricsPositionsBezier _bezierPositions;
        private readonly TrackMetricsExplicitHeadingsProvider _explicitHeadings;
        public ITrackMetricsPositionProvider Positions { get; }
        public bool HasHeadings { get; set; }
        public int MinTimeOffsetMs { get; }
        public int MaxTimeOffsetMs { get; }

        public TrackMetrics(List<SonarLogDataPoint> points, List<System.Tuple<int, float>> headings, bool explicitPositions)
        {
            // With null points nothing is built and both time offsets stay 0.
            if (points == null)
                return;

            MinTimeOffsetMs = (points?.Count > 0) ? points[0].TimeOffsetMs : 0;
            MaxTimeOffsetMs = (points?.Count > 0) ? points[points.Count - 1].TimeOffsetMs : 0;
            _explicitPositions = new TrackMetricsPositionsExplicit(points);
            _bezierPositions = new TrackMetricsPositionsBezier(points);
            // Explicit headings are used only when more than 10 samples exist; with 10 or fewer,
            // heading queries give NaN or fall back to course over ground.
            HasHeadings = headings?.Count > 10;
            _explicitHeadings = HasHeadings ? new TrackMetricsExplicitHeadingsProvider(headings) : null;
            // The cast gives the conditional a common type, since the two provider classes share
            // only the interface.
            Positions = explicitPositions ? _explicitPositions : (ITrackMetricsPositionProvider)_bezierPositions;
            _depths = PopulateDepths(points);
            // This must run after Positions is assigned, because speeds are computed by walking
            // it.
            _speeds = PopulateSpeeds();
        }

        private MetricListDouble PopulateSpeeds()
        {
            // Starting a day back makes the first position pass the 10-second gap test, so it only
            // seeds lastPosition.
            var lastTime = -86400000; // one day before epoch
            MetricPoint<Point> lastPosition = null;

            var speeds = new MetricListDouble();

            foreach (var position in Positions)
            {
                // A position is used only if it comes more than 10 s after the last one used, so
                // each speed spans more than 10 s of travel.
                if (position.TimeMs - lastTime > 10000)
                {
                    if (lastPosition != null)
                    {
                        var distance = DistanceCalculations.DistancePointToPointMetres(lastPosition.Value, position.Value);
                        // Speed is in metres per second, stamped at the midpoint time: fixes at 0
                        // and 12000 ms that are 60 m apart give 5 m/s at 6000 ms.
                        speeds.Add(new MetricPoint<double>((lastTime + position.TimeMs) / 2, distance / ((position.TimeMs - lastTime) / 1000.0)));
                    }
                    lastPosition = position;
                    lastTime = position.TimeMs;
                }
            }

            return speeds;
        }

        private static MetricListDouble PopulateDepths(IEnumerable<SonarLogDataPoint> trackPoints)
        {
            return new MetricListDouble(trackPoints?.Select(tp => new MetricPoint<double>(tp.TimeOffsetMs, tp.DepthCm)));
        }

        public void ReplaceDepths(MetricListDouble newDepths)
        {
            _depths.Clear();
            foreach (var depth in newDepths)
            {
                // Each value is multiplied by 100 to match the DepthCm scale of the logged depths,
                // so 2.5 becomes 250.
                _depths.Add(new MetricPoint<double>(depth.TimeMs, depth.Value * 100));
            }
        }

        public double DepthAtTime(int timeMs)
        {
            return _depths.ValueAtTime(timeMs);
        }

        public double SpeedAtTime(int timeMs)
        {
            return _speeds.ValueAtTime(timeMs);
        }

        public Point PositionAtTime(int timeMs)
        {
            return Positions.PositionAtTime(timeMs);
        }

        public double HeadingOrCogAtTime(int timeMs, bool useHeadingsIfAvailable)
        {
            // Explicit headings are used only when they are loaded and requested; otherwise the
            // curve-fitted course over ground is returned.
            return (_explicitHeadings != null) && useHeadingsIfAvailable ? _explicitHeadings.HeadingAtTime(timeMs) : CogAtTime(timeMs);
        }
        
        public double HeadingAtTime(int timeMs)
        {
            // NaN means no explicit headings were loaded.
            return _explicitHeadings?.HeadingAtTime(timeMs) ?? double.NaN;
        }

        public double CogAtTime(int timeMs)
        {
            return _bezierPositions.CogAtTime(timeMs);
        }
    }

}
