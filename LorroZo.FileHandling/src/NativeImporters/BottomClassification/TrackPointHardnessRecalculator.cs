/*
 * Replays the pings of an IDX file through a hardness_calculator and writes hardness values into
 * the given track points. Pings are matched to points by time offset.
 */
using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.BottomClassification
{
    public class TrackPointHardnessRecalculator
    {
        public static void ReacalculateTrackPointHardness(List<SonarLogDataPoint> dataPoints, string idxFilename, eSonarChannel channel)
        {
            var calc = new hardness_calculator();
            var pingReader = new IDXPingReader(idxFilename, channel, dataPoints);
            var trackpoint = 0;
            foreach (var ping in pingReader)
            {
                calc.add_ping(ping);
                // When a ping reaches point k's time offset, the averages so far are written to
                // point k - 1 and k moves on. The first match only starts the count, and the last
                // point never receives values.
                if (trackpoint > 0 && trackpoint < dataPoints.Count)
                {
                    if (ping.time_ms >= dataPoints[trackpoint].TimeOffsetMs)
                    {
                        calc.set_track_point_hardness_values(dataPoints[trackpoint - 1].HardnessValues);
                        trackpoint++;
                    }
                }
                else if (trackpoint == 0 && trackpoint < dataPoints.Count)
                {
                    if (ping.time_ms >= dataPoints[trackpoint].TimeOffsetMs)
                    {
                        trackpoint++;
                    }
                }
            }
        }
    }
}
