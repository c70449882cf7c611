/*
 * Gathers the overall time span and depth range of a set of segments. The span runs from the
 * earliest start to the latest end, and the range from the smallest UpperLimit to the largest
 * LowerLimit.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Runtime;

	public class SonarIndexInfo
	{
		public int MinTime { get; private set; }
		public int MaxTime { get; private set; }

		public int TimeRange
		{
			get { return MaxTime - MinTime; }
		}

		public double MinRange { get; private set; }
		public double MaxRange { get; private set; }

		public double LimitsRange
		{
			get { return MaxRange - MinRange; }
		}

		public SonarIndexInfo(IEnumerable<SonarDBSegmentInfo> indexEntries)
		{
			populate_index_info(indexEntries);
		}

		private void populate_index_info(IEnumerable<SonarDBSegmentInfo> indexEntries)
		{
			// The starting values sit at the opposite extremes so the first entry replaces them.
			// With no entries they stay, leaving MinTime at int.MaxValue and MaxTime at
			// int.MinValue.
			MinTime = int.MaxValue;
			MaxTime = int.MinValue;
			MinRange = double.MaxValue;
			MaxRange = double.MinValue;

			foreach (SonarDBSegmentInfo entry in indexEntries)
			{
				MinTime = Math.Min(MinTime, entry.StartTimeMs);
				MaxTime = Math.Max(MaxTime, entry.EndTimeMs);
				MinRange = Math.Min(MinRange, entry.UpperLimit);
				MaxRange = Math.Max(MaxRange, entry.LowerLimit);
			}
		}
	}
}
