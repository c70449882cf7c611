using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    /// <summary>
    /// Collects valid-sonar pings into segments whose ping length and lower limit stay within the
    /// margins set from the first ping. Completed must be called before ChannelSegments is read;
    /// until then it is null.
    /// </summary>
    public class SonarIndexDBImporter : IPingConsumer
    {
        /// <summary>
        /// A segment is closed after 512 pings, so 1300 pings with steady settings give segments of
        /// 512, 512 and 276.
        /// </summary>
        private const int PINGS_PER_PATCH = 512;
        /// <summary>
        /// Every 16th ping in a segment records its index and time, so a full 512-ping segment
        /// holds 32 PingTimes entries.
        /// </summary>
        private const int PINGS_PER_SEGMENT = 16;

        private readonly eSonarChannel _sonarChannel;
        private readonly eSonarType _sonarType;

        protected List<SonarDBSegmentInfo> SonarDBSegmentInfoList;

        private SonarDBSegmentInfo CurrentSonarDBSegmentInfo;

        public Dictionary<eSonarChannel, List<SonarDBSegmentInfo>> ChannelSegments;

        /// <summary>
        /// A new segment starts as a single point in time with no pings; the caller adds the first
        /// ping and its count.
        /// </summary>
        private SonarDBSegmentInfo SegmentInfoFromPing(PingData ping)
        {
            var segmentInfo = new SonarDBSegmentInfo
            {
                Channel = ping.channel.display_channel_for_channel(),
                StartTimeMs = ping.time_ms,
                EndTimeMs = ping.time_ms,
                UpperLimit = ping.upper_limit,
                LowerLimit = ping.lower_limit,
                PingLength = ping.ping_length,
                PingCount = 0
            };
            segmentInfo.SetPingAndLimitMargins(ping.channel);
            return segmentInfo;
        }

        internal SonarIndexDBImporter(eSonarType sonarType)
        {
            _sonarType = sonarType;
            // All segments are keyed under the display channel of the sonar type, not the raw
            // channel of each ping.
            _sonarChannel = sonarType.display_channel_for_channel();

            SonarDBSegmentInfoList = new List<SonarDBSegmentInfo>();
        }

        public void process_ping(PingData ping)
        {
            if (ping.has_valid_sonar)
            {
                update_index_entries(ping);
            }
        }

        public virtual void Completed()
        {
            ChannelSegments = new Dictionary<eSonarChannel, List<SonarDBSegmentInfo>>
            {
                {_sonarChannel, SonarDBSegmentInfoList}
            };
        }

        /// <summary>
        /// The end time is moved before the split test, so a segment that is closed still ends at
        /// the time of the ping that opened the next one.
        /// </summary>
        private void update_index_entries(PingData ping)
        {
            // check if the most recently created segment is suitable. there are a number of reasons why it might not be - ping length, ping count, etc.
            // if it's not suitable, start a new one. if it is suitable, continue to append to it.
            if (CurrentSonarDBSegmentInfo != null)
                CurrentSonarDBSegmentInfo.EndTimeMs = ping.time_ms;

            // Only the lower limit and ping length are tested against the margins; a change in
            // upper limit alone never starts a new segment.
            if (CurrentSonarDBSegmentInfo == null ||
                Math.Abs(CurrentSonarDBSegmentInfo.LowerLimit - ping.lower_limit) > CurrentSonarDBSegmentInfo.LimitMargin ||
                Math.Abs(CurrentSonarDBSegmentInfo.PingLength - ping.ping_length) > CurrentSonarDBSegmentInfo.PingMargin ||
                CurrentSonarDBSegmentInfo.PingCount >= PINGS_PER_PATCH)
            {
                SonarDBSegmentInfoList.Add(CurrentSonarDBSegmentInfo = SegmentInfoFromPing(ping));
            }

            //
            // adjust the existing range values - the lower limit is how deep into the water column we are going to clip the data so we don't
            // waste space storing the depths that we are never going to look at, and ping length is how many bytes each ping in the water column
            // is going to have.
            CurrentSonarDBSegmentInfo.PingLength = Math.Min(CurrentSonarDBSegmentInfo.PingLength, ping.ping_length);
            // Keeping the minimum of each ping's length and limit means every stored ping has at
            // least PingLength bytes, so later readers can clip all pings in the segment to the
            // same size.
            CurrentSonarDBSegmentInfo.LowerLimit = Math.Min(CurrentSonarDBSegmentInfo.LowerLimit, ping.lower_limit);

            if (CurrentSonarDBSegmentInfo.PingCount % PINGS_PER_SEGMENT == 0)
                CurrentSonarDBSegmentInfo.PingTimes.Add(new Tuple<int, int>(CurrentSonarDBSegmentInfo.PingCount, ping.time_ms));

            // The count goes up before the bytes are added, so PingCount always equals the number
            // of stored pings once this method returns.
            CurrentSonarDBSegmentInfo.PingCount++;
            CurrentSonarDBSegmentInfo.PingData.Add(ping.ping_bytes);
        }
    }
}
