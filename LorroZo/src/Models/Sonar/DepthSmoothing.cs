/*
 * Smooths a series of values with a triangular weighted average over runningSumSize points either
 * side. It returns a new list with one point per input and the same times. Values of zero or below
 * are left out of every average. Null lists, and lists under 10 points, come back as the same
 * list.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using LorroZo.Models.Sonar.Metrics;

	internal class DepthSmoothing
	{
		internal static List<MetricPoint<double>> DoSmoothing(List<MetricPoint<double>> Points, int runningSumSize)
		{
			if (Points == null || Points.Count < 10)
			{
				return Points;
			}

			double lastSmoothedValue = 0d;
			List<MetricPoint<double>> smoothedPoints = new List<MetricPoint<double>>();

			for (int i = 0; i < Points.Count; i++)
			{
				int totalWeight = 0;
				double weightedSum = 0d;

				for (int offset = -runningSumSize; offset <= runningSumSize; offset++)
				{
					int index = i + offset;
					if (index >= 0 && index < Points.Count && Points[index].Value > 0d)
					{
						int weight = runningSumSize - Math.Abs(offset);
						weightedSum += weight * Points[index].Value;
						totalWeight += weight;
					}
				}

				// With runningSumSize 2 the weights run 0,1,2,1,0, so a reading whose only valid
				// neighbours lie at the window's ends scores exactly 2. Such a reading repeats the
				// last averaged value. Until an average exists it falls through to be averaged,
				// and with no valid weight at all the raw point is copied.
				if (totalWeight <= runningSumSize && lastSmoothedValue > 0d)
				{
					MetricPoint<double> heldPoint = new MetricPoint<double>(Points[i].TimeMs, lastSmoothedValue);
					smoothedPoints.Add(heldPoint);
				}
				else if (totalWeight > 0)
				{
					MetricPoint<double> averagedPoint = new MetricPoint<double>(Points[i].TimeMs, weightedSum / totalWeight);
					smoothedPoints.Add(averagedPoint);
					lastSmoothedValue = averagedPoint.Value;
				}
				else
				{
					smoothedPoints.Add(new MetricPoint<double>(Points[i].TimeMs, Points[i].Value));
				}
			}

			return smoothedPoints;
		}
	}
}
