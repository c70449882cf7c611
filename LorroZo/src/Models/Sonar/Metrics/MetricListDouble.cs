using System;
using System.Collections.Generic;

namespace LorroZo.Models.Sonar.Metrics
{
    public class MetricListDouble : MetricsList<double>
    {
        public MetricListDouble(IEnumerable<MetricPoint<double>> points) : base(points)
        {
        }

        public MetricListDouble()
        {

        }

        /// <summary>
        /// Performs a linear interpolation between two a point on a line. v = v1 + (t - t1)/(t2 - t1) * (v2 - v1). If (t1 == t2) then return the average of the
        /// two values
        /// </summary>
        public static double LinearInterp(double v1, double v2, int t1, int t2, int time)
        {
            // Example: v1=10, v2=20, t1=0, t2=1000, time=250 gives 12.5. Equal times give the
            // average to avoid a division by zero. A time outside t1..t2 extrapolates.
            return t1 - t2 != 0 ? v1 + ((double)time - t1) / (t2 - t1) * (v2 - v1) : (v1 + v2) / 2;
        }

        /// <summary>
        /// Performs a linear interpolation on the returned points to get a semi-accurate value at a given point in time. 
        /// Requires MetricsList to be sorted by time
        /// </summary>
        public double ValueAtTime(int timeMs)
        {
            MetricPoint<double> point1;
            MetricPoint<double> point2;
            // An empty list gives 0. Times before the first or after the last point give that end
            // point's value.
            var rtn = PointsForTime(timeMs, out point1, out point2, out _);
            switch (rtn)
            {
                case 1:
                    return point1.Value;
                case 2:
                    return LinearInterp(point1.Value, point2.Value, point1.TimeMs, point2.TimeMs, timeMs);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Triangular weighting: weight = runningSumSize - |offset|, so for size 2 the weights are
        /// 0,1,2,1,0. Neighbours at exactly ±size count for nothing. Values of zero or less are
        /// left out of every average. Lists under 10 points are not changed.
        /// </summary>
        public void Smooth(int runningSumSize)
        {
            if (PointList.Count < 10)
                return;

            var firstValueParsed = 0.0;
            var smoothList = new MetricListDouble();

            for (var i = 0; i < PointList.Count; i++)
            {
                //Weighted average based on distance to the current point
                var totalWeightedValue = 0.0;
                var totalWeight = 0;
                for (var j = -runningSumSize; j <= runningSumSize; j++)
                {
                    var index = i + j;
                    if (index >= 0 && index < PointList.Count && PointList[index].Value > 0)
                    {
                        var weight = runningSumSize - Math.Abs(j);
                        totalWeightedValue += weight * PointList[index].Value;
                        totalWeight += weight;
                    }
                }

                // When the valid neighbours carry too little weight, the most recent smoothed
                // value is repeated instead. This only happens once at least one average has been
                // produced.
                if (totalWeight <= runningSumSize && firstValueParsed > 0)
                {
                    var metric = new MetricPoint<double>(PointList[i].TimeMs, firstValueParsed);
                    smoothList.Add(metric);
                }
                else if (totalWeight > 0)
                {
                    var newMetric = new MetricPoint<double>(PointList[i].TimeMs, totalWeightedValue / totalWeight);
                    smoothList.Add(newMetric);
                    firstValueParsed = newMetric.Value;
                }
                else
                {
                    // No usable neighbour and no earlier average, so the raw value is kept.
                    smoothList.Add(new MetricPoint<double>(PointList[i].TimeMs, PointList[i].Value));
                }
            }

            // Results were gathered in a separate list so that every average read unsmoothed
            // neighbours.
            PointList.Clear();
            PointList.AddRange(smoothList);
        }
    }
}
