/*
 * Holds one sonar recording: its file path, name, time zone, and per-channel data keyed by sonar
 * channel, with one channel marked as primary. PrimaryTrack looks up the primary channel's data.
 * SwapSidescanChannels exchanges the port and starboard entries, and DebugDump summarises the
 * element counts of each channel.
 */
using LorroZo.Core;
using LorroZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorroZo.Models
{
	public class Track
	{
		private readonly string m_full_filename;
		private string m_name;
		private eWaterType m_water_type;
		private float m_water_temperature;
		private TimeZoneInfo m_time_zone;
		private Dictionary<eSonarChannel, TrackChannel> m_track_channels;
		private eSonarChannel m_primary_channel;

		public Track(string fullFilename, string name, TimeZoneInfo time_zone, Dictionary<eSonarChannel,TrackChannel> track_channels)
		{
			m_full_filename = fullFilename;
			Name = name;
			TimeZone = time_zone;
			TrackChannels = track_channels;
			// The first key enumerated becomes primary. An empty dictionary leaves PrimaryChannel
			// at its default enum value, and a null one throws here.
			foreach (var key in track_channels.Keys)
			{
				PrimaryChannel = key;
				break;
			}
		}

		public string FullFilename
		{
			get { return m_full_filename; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public eWaterType WaterType
		{
			get { return m_water_type; }
			private set { m_water_type = value; }
		}

		public float WaterTemperature
		{
			get { return m_water_temperature; }
			private set { m_water_temperature = value; }
		}

		public TimeZoneInfo TimeZone
		{
			get { return m_time_zone; }
			private set { m_time_zone = value; }
		}

		public Dictionary<eSonarChannel, TrackChannel> TrackChannels
		{
			get { return m_track_channels; }
			private set { m_track_channels = value; }
		}

		public eSonarChannel PrimaryChannel
		{
			get { return m_primary_channel; }
			set { m_primary_channel = value; }
		}

		/// <summary>
		/// Returns null when there are no channels or the primary key is absent, for example after
		/// a swap removed it.
		/// </summary>
		public TrackChannel PrimaryTrack
		{
			get { 
			if (TrackChannels != null && TrackChannels.ContainsKey(PrimaryChannel))
			{
				return TrackChannels[PrimaryChannel];
			}
			return null;
			}
		}

		/// <summary>
		/// When both sides exist they trade places. When only port exists, it moves to the
		/// starboard key and the port key is removed. PrimaryChannel is not updated, so a primary
		/// of Sidescan_Port then gives a null PrimaryTrack.
		/// </summary>
		public void SwapSidescanChannels()
		{
			TrackChannel left,right;
			TrackChannels.TryGetValue(eSonarChannel.Sidescan_Port, out left);
			TrackChannels.TryGetValue(eSonarChannel.Sidescan_Starboard, out right);
			// Each channel object is told its new channel before being stored under the new key,
			// so the object and its key stay in step.
			left?.SetChannel(eSonarChannel.Sidescan_Starboard);
			right?.SetChannel(eSonarChannel.Sidescan_Port);
			if (left != null)
			{
				TrackChannels[eSonarChannel.Sidescan_Starboard] = left;
			}
			else if (TrackChannels.ContainsKey(eSonarChannel.Sidescan_Starboard))
			{
				TrackChannels.Remove(eSonarChannel.Sidescan_Starboard);
			}
			if (right != null)
			{
				TrackChannels[eSonarChannel.Sidescan_Port] = right;
			}
			else if (TrackChannels.ContainsKey(eSonarChannel.Sidescan_Port))
			{
				TrackChannels.Remove(eSonarChannel.Sidescan_Port);
			}
		}

		/// <summary>
		/// Writes one line per channel with its counts of GPS positions, sonar file index entries
		/// and headings. It throws if TrackChannels is null.
		/// </summary>
		public string DebugDump
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("Dumping " + Name);
				foreach (var kvp in TrackChannels)
				{
					builder.AppendLine(string.Format("{0} - GPS possitions: {1}, Sonar file indexes: {2}, Headings {3}", kvp.Key,kvp.Value.Track_points.Count, kvp.Value.SonarFileIndexEntries.Count, kvp.Value.Headings.Count));
				}
				return builder.ToString();
			}
		}


	}
}
