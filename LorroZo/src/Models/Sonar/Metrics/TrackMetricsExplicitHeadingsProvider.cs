/*
 * Turns logged heading samples into degree values keyed by time and gives the heading at any time.
 * Outside the sampled range it holds the nearest sample. Between samples it interpolates the
 * shortest way around the compass. Course over ground here is the same as heading.
 */
using LorroZo.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorroZo.Models.Sonar.Metrics
{
    public class TrackMetricsExplicitHeadingsProvider : ITrackMetricsHeadingsProvider
    {
        private readonly MetricListDouble _headings;

        public TrackMetricsExplicitHeadingsProvider(IEnumerable<Tuple<int, float>> headings)
        {
            // Each sample passes through MathUtils.to_degrees, so the stored values suit the 180
            // and 360 checks below.
            _headings = new MetricListDouble(headings.Select(heading => new MetricPoint<double>(heading.Item1, MathUtils.to_degrees(heading.Item2))));
        }

        public double HeadingAtTime(int timeMs)
        {
            MetricPoint<double> pointOne;
            MetricPoint<double> pointTwo;
            var rtn = _headings.PointsForTime(timeMs, out pointOne, out pointTwo, out _);
            switch (rtn)
            {
                case 1:
                    return pointOne.Value;
                case 2:
                    {
                        var v1 = pointOne.Value;
                        var v2 = pointTwo.Value;

                        // Unwraps across north before interpolating: 350 and 10 become -10 and 10,
                        // so halfway gives 0; the result is brought back into 0..360.
                        if (Math.Abs(v1 - v2) > 180)
                        {
                            if (v1 > v2)
                                v1 -= 360;
                            else
                                v2 -= 360;
                        }
                        // Adding 360 before the modulo turns negative results such as -5 into 355.
                        return (MetricListDouble.LinearInterp(v1, v2, pointOne.TimeMs, pointTwo.TimeMs, timeMs) + 360) % 360;
                    }
                default:
                    // An empty heading list gives 0.
                    return 0;
            }
        }

        public double CogAtTime(int timeMs)
        {
            return HeadingAtTime(timeMs);
        }
    }
}
