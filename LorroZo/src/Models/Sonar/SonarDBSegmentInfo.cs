/*
 * Describes one stored block of sonar pings for a channel: its time span, depth limits, ping sizes
 * and margins, and the raw bytes of each ping. It also keeps (ping index, time in ms) anchors.
 * TimeForPingOffset and PingOffsetForTime convert between ping positions and times by linear
 * interpolation between those anchors. Beyond the anchors they fall back on the segment's start
 * and end times. Segments sort by start time.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime;
	using LorroZo.Core;

	public class SonarDBSegmentInfo : object, ICloneable, IComparable
	{
		public long Id;
		public eSonarChannel Channel;
		public int StartTimeMs;
		public int EndTimeMs;
		public double LowerLimit;
		public double UpperLimit;
		public int PingLength;
		public int PingCount;
		public int LimitMargin;
		public int PingMargin;
		public List<Tuple<int, int>> PingTimes;
		public List<byte[]> PingData;
		public int TextureSlice;
		public int TextureX;
		public int TextureY;

		/// <summary>
		/// Copies the settings and the anchor list, but not Id or the texture fields, and starts
		/// with no ping bytes.
		/// </summary>
		public SonarDBSegmentInfo(SonarDBSegmentInfo segment)
		{
			Channel = segment.Channel;
			StartTimeMs = segment.StartTimeMs;
			EndTimeMs = segment.EndTimeMs;
			LowerLimit = segment.LowerLimit;
			UpperLimit = segment.UpperLimit;
			PingLength = segment.PingLength;
			PingCount = segment.PingCount;
			LimitMargin = segment.LimitMargin;
			PingMargin = segment.PingMargin;
			PingTimes = new List<Tuple<int, int>>(segment.PingTimes);
			PingData = new List<byte[]>();
		}

		public SonarDBSegmentInfo()
		{
			PingTimes = new List<Tuple<int, int>>();
			PingData = new List<byte[]>();
		}

		/// <summary>
		/// Flattens all pings into one buffer, one ping after another, each resampled to
		/// newPingLength (PingLength when -1). Each output sample takes the source sample at the
		/// scaled position, clamped to that ping's last byte. With PingLength 1000 and
		/// newPingLength 500, output sample 3 reads source sample 6. The long cast keeps the
		/// product from overflowing int.
		/// </summary>
		public byte[] GetPingBuffer(int newPingLength = -1)
		{
			if (newPingLength == -1)
			{
				newPingLength = PingLength;
			}

			byte[] buffer = new byte[PingData.Count * newPingLength];
			for (int ping = 0; ping < PingData.Count; ping++)
			{
				for (int sample = 0; sample < newPingLength; sample++)
				{
					int sourceIndex = Math.Min((int)((long)sample * PingLength / newPingLength), PingData[ping].GetLength(0) - 1);
					buffer[ping * newPingLength + sample] = PingData[ping][sourceIndex];
				}
			}
			return buffer;
		}

		/// <summary>
		/// Sidescan and SideVu types get margins 50 and 500; every other type gets 0 and 50.
		/// </summary>
		public void SetPingAndLimitMargins(eSonarType channel)
		{
			switch (channel)
			{
				case eSonarType.SidescanLeft:
				case eSonarType.SidescanRight:
				case eSonarType.SidescanComposite:
				case eSonarType.SidescanLeft800:
				case eSonarType.SidescanRight800:
				case eSonarType.SidescanComposite800:
				case eSonarType.SideVuLeft:
				case eSonarType.SideVuRight:
					LimitMargin = 50;
					PingMargin = 500;
					return;
			}
			LimitMargin = 0;
			PingMargin = 50;
		}

		/// <summary>
		/// Also copies Id and the texture fields. The ping data list comes from the parameterless
		/// constructor and stays empty.
		/// </summary>
		public SonarDBSegmentInfo Clone()
		{
			return new SonarDBSegmentInfo
			{
				Id = Id,
				Channel = Channel,
				StartTimeMs = StartTimeMs,
				EndTimeMs = EndTimeMs,
				LowerLimit = LowerLimit,
				UpperLimit = UpperLimit,
				PingLength = PingLength,
				PingCount = PingCount,
				LimitMargin = LimitMargin,
				PingMargin = PingMargin,
				PingTimes = new List<Tuple<int, int>>(PingTimes),
				TextureSlice = TextureSlice,
				TextureX = TextureX,
				TextureY = TextureY
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public int CompareTo(object obj)
		{
			return StartTimeMs.CompareTo((obj as SonarDBSegmentInfo).StartTimeMs);
		}

		/// <summary>
		/// Returns an anchor's time when the ping matches exactly; otherwise it interpolates
		/// between the anchors either side. Before the first anchor, the span starts from ping 0 at
		/// StartTimeMs. Past the last anchor, or with no anchors, the span covers the whole segment
		/// from ping 0 to PingCount. With anchors (0, 1000) and (100, 2000), ping 50 gives 1500.
		/// </summary>
		public int TimeForPingOffset(int ping_index)
		{
			if (PingTimes != null)
			{
				int startTime = StartTimeMs;
				int endTime = EndTimeMs;
				int pingSpan = PingCount;
				int startPing = 0;

				for (int i = 0; i < PingTimes.Count; i++)
				{
					if (PingTimes[i].Item1 == ping_index)
					{
						return PingTimes[i].Item2;
					}
					if (PingTimes[i].Item1 > ping_index)
					{
						endTime = PingTimes[i].Item2;
						pingSpan = PingTimes[i].Item1;
						if (i > 0)
						{
							startTime = PingTimes[i - 1].Item2;
							pingSpan = PingTimes[i].Item1 - PingTimes[i - 1].Item1;
							startPing = PingTimes[i - 1].Item1;
						}
						break;
					}
				}

				float fraction = (float)(ping_index - startPing) / (float)pingSpan;
				float timeSpan = endTime - startTime;
				return (int)(fraction * timeSpan + startTime);
			}
			// A null anchor list gets the same whole-segment scaling.
			return (int)((float)ping_index / (float)PingCount * (EndTimeMs - StartTimeMs)) + StartTimeMs;
		}

		/// <summary>
		/// Works the other way round, and rounds to a whole ping. Times before the first known ping
		/// scale from ping 0 at StartTimeMs; times after the last known ping
		/// scale toward PingCount at EndTimeMs. It throws if PingTimes is empty or the time lies
		/// past EndTimeMs.
		/// </summary>
		public float PingOffsetForTime(int timeMs)
		{
			for (int i = 0; i < PingTimes.Count; i++)
			{
				if (PingTimes[i].Item2 == timeMs)
				{
					return PingTimes[i].Item1;
				}
				if (i < PingTimes.Count - 1 && PingTimes[i].Item2 < timeMs && PingTimes[i + 1].Item2 > timeMs)
				{
					// Anchors (0, 1000) and (100, 2000) with time 1250 give fraction 0.25 and ping
					// 25. This step expects the anchors in ascending time order.
					float fraction = (float)(timeMs - PingTimes[i].Item2) / (float)(PingTimes[i + 1].Item2 - PingTimes[i].Item2);
					return (float)Math.Round((double)(PingTimes[i].Item1 + (PingTimes[i + 1].Item1 - PingTimes[i].Item1) * fraction));
				}
			}

			if (PingTimes.Count > 0 && timeMs < PingTimes[0].Item2)
			{
				Tuple<int, int> firstPingTime = PingTimes[0];
				float fraction = (float)(timeMs - StartTimeMs) / (float)(firstPingTime.Item2 - StartTimeMs);
				return (float)Math.Round((double)(firstPingTime.Item1 * fraction));
			}

			if (timeMs <= EndTimeMs)
			{
				Tuple<int, int> lastPingTime = PingTimes[PingTimes.Count - 1];
				float fraction = (float)(timeMs - lastPingTime.Item2) / (float)(EndTimeMs - lastPingTime.Item2);
				return (float)Math.Round((double)(lastPingTime.Item1 + (PingCount - lastPingTime.Item1) * fraction));
			}

			throw new Exception("Could not locate ping time");
		}
	}
}
