/*
 * Reads pings for one channel from a sonar index database. The constructor loads the channel's
 * segments and a time-sorted copy of the given depth points. Enumeration reads each segment's
 * image bytes, copies them into one buffer per ping and yields an idx_ping_data whose depth is
 * interpolated from the depth points at that ping's time. Position, heading and speed are zero.
 * idx_ping_data maps linearly between depth and sample index across the range from upper_limit to
 * lower_limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.LogFileReaders;
using LorroZo.FileHandling.SonarDB;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    class IDXPingReader : native_sonar_log_reader
    {
        private readonly List<SonarDBSegmentInfo> _segments;
        private readonly string _filename;
        private readonly List<SonarLogDataPoint> _depthPoints;

        public IDXPingReader(string filename, eSonarChannel channel, List<SonarLogDataPoint> depthPoints)
        {
            _filename = filename;
            // The points are copied into a new list, so the sort below does not reorder the
            // caller's list.
            _depthPoints = new List<SonarLogDataPoint>(depthPoints);
            // Sorting by time gives BinarySearch in depthForTime the order it needs.
            _depthPoints.Sort((l, r) => l.TimeOffsetMs.CompareTo(r.TimeOffsetMs));
            var sonarDB = new SonarDBSerializer(filename, false);
            // Takes the first stored channel whose Channel equals the requested one.
            var channelInfo = sonarDB.LoadChannels().FirstOrDefault(p => p.Channel == channel);
            _segments = sonarDB.LoadSonarSegments(channelInfo.dbId, channelInfo.Channel);
        }

        private double depthForTime(int timeOffsetMs)
        {
            // The probe point carries only the time; a non-negative result is an exact match.
            var idx = _depthPoints.BinarySearch(new SonarLogDataPoint(0, 0, 0, timeOffsetMs, 0, null));
            if (idx >= 0) return _depthPoints[idx].DepthCm;
            // The complement is the index of the first point later than the requested time.
            idx = ~idx;
            // A time before the first point holds the first depth.
            if (idx == 0) return _depthPoints[0].DepthCm;
            var leftIdx = idx - 1;
            var left = _depthPoints[leftIdx];
            // A time after the last point holds the last depth.
            if (idx >= _depthPoints.Count) return _depthPoints[_depthPoints.Count - 1].DepthCm;
            var right = _depthPoints[idx];
            // Linear interpolation in centimetres. For example, a point at 1000 ms and 500 cm and
            // a point at 2000 ms and 700 cm give 500 + 0.25 × 200 = 550 cm at 1250 ms, which
            // becomes depth_m 5.5.
            return left.DepthCm + (timeOffsetMs - left.TimeOffsetMs) / (double) (right.TimeOffsetMs - left.TimeOffsetMs) *
                   (right.DepthCm - left.DepthCm);
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            var imageReader = new IndexDBImageReader(_filename);
            foreach (var segment in _segments)
            {
                // The segment's bytes are laid out ping after ping, each PingLength long, so ping
                // i starts at i × PingLength.
                var segmentBytes = imageReader.read_bytes_for_segment(segment, segment.PingLength, segment.PingCount);
                // A buffer is allocated for each ping, so kept pings keep their own samples.
                for (var i = 0; i < segment.PingCount; i++)
                {
                    var pingBytes = new byte[segment.PingLength];
                    for (var j = 0; j < segment.PingLength; j++)
                        pingBytes[j] = segmentBytes[i * segment.PingLength + j];
                    var timeOffset = segment.TimeForPingOffset(i);
                    yield return new idx_ping_data
                    {
                        frequency = 0,
                        latitude = 0,
                        longitude = 0,
                        heading = 0,
                        depth_m = depthForTime(timeOffset) / 100d,
                        time_ms = timeOffset,
                        ping_bytes = pingBytes,
                        upper_limit = segment.UpperLimit,
                        lower_limit = segment.LowerLimit,
                        file_index = 0,
                        ping_length = segment.PingLength,
                        header_length = 0,
                        channel = eSonarType.idx_sonar,
                        has_valid_sonar = true,
                        speed_knots = 0,
                        has_valid_position = true
                    };

                }
            }
        }
    }

    /// <summary>
    /// Ping data for index database pings. It maps linearly between depth and sample index over the
    /// range from upper_limit to lower_limit, clamping indices to the ping.
    /// </summary>
    class idx_ping_data : PingData
    {
        public override double upper_limit { get; set; }
        public override double lower_limit { get; set; }

        public override int index_for_depth_m(double depth)
        {
            // For example, with upper 0, lower 20 and 1000 samples, depth 5 gives 250. Depths
            // outside the range clamp to 0 or 999.
            return (int)Math.Max(0, Math.Min(ping_length - 1, ping_length * ((depth - upper_limit) / (lower_limit - upper_limit))));
        }

        public override double depth_m_for_index(int index)
        {
            // This is the inverse of index_for_depth_m without clamping: index 250 gives 5.0 in
            // the example above.
            return upper_limit + (index / (float)ping_length) * (lower_limit - upper_limit);
        }
    }
}
