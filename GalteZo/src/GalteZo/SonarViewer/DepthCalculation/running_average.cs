/*
 * Smooths a 1-D series with a sliding window of HalfWindowSize cells on each side, clipped at the
 * array ends, and skips entries equal to NoValue. RunningMedian returns each window's median and,
 * through deviation, the median absolute distance from that median. RunningMean returns each
 * window's mean.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalteZo.SonarViewer.DepthCalculation
{
    internal abstract class RunningAverage
    {
        internal const int NoValue = -10000;

        protected int HalfWindowSize;
        protected int WindowSize;

        internal abstract float[] average_values(float[] values, out float[] deviation);

        protected RunningAverage(int halfWindowSize)
        {
            HalfWindowSize = halfWindowSize;
            // A half size of 2 gives a window of 5 cells centred on the index.
            WindowSize = halfWindowSize * 2 + 1;
        }
    }

    internal class RunningMedian : RunningAverage
    {

        internal RunningMedian(int halfWindowSize) : base(halfWindowSize)
        {
        }
        internal override float[] average_values(float[] values, out float[] deviation)
        {
            var length = values.GetLength(0);
            var averagedValues = new float[length];
            deviation = new float[length];

            for (int i = 0; i < length; i++)
            {
                var meters = new List<float>();
                // At i 0 with half size 2 only indices 0 to 2 are read, so windows at the edges
                // are shorter.
                for (int j = Math.Max(0, i - HalfWindowSize); j <= Math.Min(length - 1, i + HalfWindowSize); j++)
                {
                    if (values[j] != NoValue)
                        meters.Add(values[j]);
                }
                meters.Sort();
                float median = NoValue;
                if (meters.Count > 0)
                    median = meters[meters.Count / 2]; // get the median value after sorting
                averagedValues[i] = median;

                // Window [5, 1, 2] sorts to [1, 2, 5] with median 2; the distances [3, 1, 0] sort
                // to [0, 1, 3], so the deviation is 1. An empty window gives NoValue for both.
                var deviations = meters.Select(x => Math.Abs(x - median)).ToList();
                deviations.Sort();
                float deviationMedian = NoValue;
                if (deviations.Count > 0)
                    deviationMedian = deviations[deviations.Count / 2];
                deviation[i] = deviationMedian;
            }

            return averagedValues;
        }
    }

    internal class RunningMean : RunningAverage
    {
        internal RunningMean(int halfWindowSize) : base(halfWindowSize)
        {
        }
        internal override float[] average_values(float[] values, out float[] deviation)
        {
            var length = values.GetLength(0);
            var averagedValues = new float[length];
            deviation = new float[length];
            for (int i = 0; i < length; i++)
            {
                var sum = 0.0f;
                int n = 0;
                for (int j = Math.Max(0, i - HalfWindowSize); j <= Math.Min(length - 1, i + HalfWindowSize); j++)
                {
                    if (values[j] != NoValue)
                    {
                        sum += values[j];
                        n++;
                    }
                }
                // If the whole window is NoValue, n is 0 and the sentinel is returned.
                averagedValues[i] = n > 0 ? sum / n : NoValue;
            }

            return averagedValues;
        }
    }
}
