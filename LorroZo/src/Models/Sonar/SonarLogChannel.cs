/*
 * Holds one sonar channel's track points, index segments and headings, along with summary values
 * derived from them. These are the start and end times, the depth range, the segment bounds in
 * SonarIndexInfo and the TrackMetrics built from the points.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using LorroZo.Core;
	using LorroZo.Core.Geo.Geometry;
	using LorroZo.Models.Sonar.Metrics;

	public class SonarLogChannel
	{
		public eSonarChannel Channel { get; private set; }
		public long IdxChannelId { get; }
		public int Frequency { get; }
		public SonarIndexInfo SonarIndexInfo { get; }
		public sidescan_auto_gain AutoGain { get; }
		public List<SonarLogDataPoint> TrackPoints { get; }
		public TrackMetrics TrackMetrics { get; private set; }
		public List<Tuple<int, float>> Headings { get; }
		public List<SonarDBSegmentInfo> SonarFileIndexEntries { get; }
		public int MaxTrackPointOffset { get; set; }
		public int StartTimeMs { get; private set; }
		public int EndTimeMs { get; private set; }
		public double MinDepth { get; private set; }
		public double MaxDepth { get; private set; }

		public SonarLogChannel(long idxChannelId, eSonarChannel channel, int frequency, List<SonarLogDataPoint> trackPoints, List<SonarDBSegmentInfo> sonarIndexEntries, List<Tuple<int, float>> headings, sidescan_auto_gain autoGain, bool useHeadings = true)
		{
			IdxChannelId = idxChannelId;
			Frequency = frequency;
			Channel = channel;
			TrackPoints = trackPoints;
			// TrackPoints must be assigned before this call, since it reads only that list.
			UpdateTrackMinMaxValues();
			// When useHeadings is false the metrics are built without headings, though Headings
			// still keeps the list.
			TrackMetrics = new TrackMetrics(trackPoints, useHeadings ? headings : null, false);
			SonarFileIndexEntries = sonarIndexEntries;
			Headings = headings;
			AutoGain = autoGain;
			SonarIndexInfo = new SonarIndexInfo(sonarIndexEntries);
		}

		public void UpdateTrackMetrics(List<SonarLogDataPoint> trackPoints, List<Tuple<int, float>> headings, bool explicitPositions)
		{
			TrackMetrics = new TrackMetrics(trackPoints, headings, explicitPositions);
		}

		/// <summary>
		/// Start and end times come from the first and last points, so the list is taken to be in
		/// time order. MaxTrackPointOffset is the largest offset found, never below 0. An empty
		/// list zeroes the depths and times but leaves MaxTrackPointOffset as it was.
		/// </summary>
		public void UpdateTrackMinMaxValues()
		{
			if (TrackPoints.Count == 0)
			{
				MinDepth = 0d;
				MaxDepth = 0d;
				StartTimeMs = 0;
				EndTimeMs = 0;
				return;
			}

			StartTimeMs = TrackPoints[0].TimeOffsetMs;
			EndTimeMs = TrackPoints[TrackPoints.Count - 1].TimeOffsetMs;
			MaxTrackPointOffset = 0;
			MinDepth = double.MaxValue;
			MaxDepth = double.MinValue;

			foreach (SonarLogDataPoint point in TrackPoints)
			{
				if (point.TimeOffsetMs > MaxTrackPointOffset)
				{
					MaxTrackPointOffset = point.TimeOffsetMs;
				}
				MaxDepth = Math.Max(point.DepthCm, MaxDepth);
				MinDepth = Math.Min(point.DepthCm, MinDepth);
			}
		}

		/// <summary>
		/// Every index segment is relabelled too, so the segments agree with the channel that holds
		/// them.
		/// </summary>
		public void SetChannel(eSonarChannel channel)
		{
			Channel = channel;
			foreach (SonarDBSegmentInfo entry in SonarFileIndexEntries)
			{
				entry.Channel = channel;
			}
		}
	}
}
