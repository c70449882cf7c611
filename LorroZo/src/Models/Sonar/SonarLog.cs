/*
 * Groups the channels read from one sonar log file under their channel keys. It picks one channel
 * as the primary track and one as the sidescan track. The track properties look channels up by
 * those chosen keys, so a missing key yields null rather than an exception.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using System.Text;
	using LorroZo.Core;

	public class SonarLog
	{
		public string FullFilename { get; }
		public bool HasSidescan { get; }
		public Dictionary<eSonarChannel, SonarLogChannel> TrackChannels { get; private set; }
		public eSonarChannel PrimaryChannel { get; set; }
		public eSonarChannel SidescanChannel { get; set; }

		public SonarLogChannel PrimarySonarLog
		{
			get
			{
				if (TrackChannels != null && TrackChannels.ContainsKey(PrimaryChannel))
				{
					return TrackChannels[PrimaryChannel];
				}
				return null;
			}
		}

		public SonarLog(string fullFilename, Dictionary<eSonarChannel, SonarLogChannel> trackChannels)
		{
			FullFilename = fullFilename;
			TrackChannels = trackChannels;

			// Primary is preferred, then Downscan, then whichever key the dictionary enumerates
			// first. With no channels, PrimaryChannel keeps the enum's default value.
			if (trackChannels.ContainsKey(eSonarChannel.Primary))
			{
				PrimaryChannel = eSonarChannel.Primary;
			}
			else if (trackChannels.ContainsKey(eSonarChannel.Downscan))
			{
				PrimaryChannel = eSonarChannel.Downscan;
			}
			else if (trackChannels.Count > 0)
			{
				PrimaryChannel = trackChannels.Keys.First();
			}

			// Right sidescan wins over left; with neither, HasSidescan stays false.
			if (trackChannels.ContainsKey(eSonarChannel.SidescanRight))
			{
				HasSidescan = true;
				SidescanChannel = eSonarChannel.SidescanRight;
				return;
			}

			if (trackChannels.ContainsKey(eSonarChannel.SidescanLeft))
			{
				HasSidescan = true;
				SidescanChannel = eSonarChannel.SidescanLeft;
			}
		}

		/// <summary>
		/// Each sidescan channel object, along with its index entries, is relabelled and stored
		/// under the opposite key. A key with no partner is removed, so a lone left channel becomes
		/// the right one. SidescanChannel is not changed, so SidescanTrack afterwards still looks
		/// up the same key name.
		/// </summary>
		public void SwapSidescanChannels()
		{
			SonarLogChannel leftChannel;
			TrackChannels.TryGetValue(eSonarChannel.SidescanLeft, out leftChannel);
			SonarLogChannel rightChannel;
			TrackChannels.TryGetValue(eSonarChannel.SidescanRight, out rightChannel);

			leftChannel?.SetChannel(eSonarChannel.SidescanRight);
			rightChannel?.SetChannel(eSonarChannel.SidescanLeft);

			if (leftChannel != null)
			{
				TrackChannels[eSonarChannel.SidescanRight] = leftChannel;
			}
			else if (TrackChannels.ContainsKey(eSonarChannel.SidescanRight))
			{
				TrackChannels.Remove(eSonarChannel.SidescanRight);
			}

			if (rightChannel != null)
			{
				TrackChannels[eSonarChannel.SidescanLeft] = rightChannel;
				return;
			}

			if (TrackChannels.ContainsKey(eSonarChannel.SidescanLeft))
			{
				TrackChannels.Remove(eSonarChannel.SidescanLeft);
			}
		}

		/// <summary>
		/// Gives one line per channel with its track point, index entry and heading counts.
		/// </summary>
		public string DebugDump
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (KeyValuePair<eSonarChannel, SonarLogChannel> channel in TrackChannels)
				{
					builder.AppendLine(string.Format("Channel={0}, Track_points={1}, Index_entries={2}, Unique_headings={3}", channel.Key, channel.Value.TrackPoints.Count, channel.Value.SonarFileIndexEntries.Count, channel.Value.Headings.Count));
				}
				return builder.ToString();
			}
		}

		public SonarLogChannel SidescanTrack
		{
			get
			{
				SonarLogChannel track = null;
				TrackChannels?.TryGetValue(SidescanChannel, out track);
				return track;
			}
		}

		public SonarLogChannel PrimaryTrack
		{
			get
			{
				SonarLogChannel track = null;
				TrackChannels?.TryGetValue(PrimaryChannel, out track);
				return track;
			}
		}
	}
}
