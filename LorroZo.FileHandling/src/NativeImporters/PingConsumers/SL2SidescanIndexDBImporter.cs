using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    /// <summary>
    /// Splits each recorded down-scan style ping into two side-scan halves, one per side, once all
    /// pings have been collected.
    /// </summary>
    internal class SL2SidescanIndexDBImporter : SonarIndexDBImporter
    {
        public SL2SidescanIndexDBImporter(eSonarType sonarType) : base(sonarType)
        {
        }

        public override void Completed()
        {
            //
            // initialise the list to hold both channel segments
            ChannelSegments = new Dictionary<eSonarChannel, List<SonarDBSegmentInfo>>
            {
                {eSonarChannel.DownScan2StarboardUpscan,new List<SonarDBSegmentInfo>()},
                {eSonarChannel.DownScan2PortUpscan,new List<SonarDBSegmentInfo>()}
            };

            //
            // split the segment info into two - one for each half of the slg down scan .
            foreach (var original in SonarDBSegmentInfoList)
            {
                // Integer division drops an odd last byte; a 1001-byte ping gives two 500-byte
                // halves and its final byte is not used.
                var trueSidescanLength = original.PingLength / 2; // the length of a half-ping - i.e. the length of a true sidescan ping.

                //
                // create the two segment info entries for the port/stbd to go into.
                var starboardSegment = new SonarDBSegmentInfo(original)
                {
                    Channel = eSonarChannel.DownScan2StarboardUpscan,
                    PingLength = trueSidescanLength,
                    UpperLimit = 0,
                    LowerLimit = Math.Abs(original.LowerLimit)
                };

                // Both halves share the time range and ping times of the original through the copy
                // constructor; only channel, length and limits differ.
                var portSegment = new SonarDBSegmentInfo(original)
                {
                    Channel = eSonarChannel.DownScan2PortUpscan,
                    PingLength = trueSidescanLength,
                    UpperLimit = 0,
                    LowerLimit = Math.Abs(original.LowerLimit)
                };

                //
                // split the ping data halves into the two segments.
                foreach (var pingBytes in original.PingData)
                {
                    // Each ping gets new arrays, so the split halves share no storage with the
                    // original ping bytes.
                    var starboardPingdata = new byte[trueSidescanLength];
                    var portPingdata = new byte[trueSidescanLength];

                    for (var i = 0; i < trueSidescanLength; i++)
                    {
                        starboardPingdata[i] = pingBytes[i + trueSidescanLength];
                        // The first half is reversed so that index 0 lies next to the centre in
                        // both halves; with 4-byte halves, bytes 3,2,1,0 go to one side and
                        // 4,5,6,7 to the other.
                        portPingdata[i] = pingBytes[trueSidescanLength - 1 - i];
                    }

                    // The reversed first half is the port side and the second half the
                    // starboard side; each goes into the segment of its own side.
                    starboardSegment.PingData.Add(starboardPingdata);
                    portSegment.PingData.Add(portPingdata);
                }

                ChannelSegments[eSonarChannel.DownScan2StarboardUpscan].Add(starboardSegment);
                ChannelSegments[eSonarChannel.DownScan2PortUpscan].Add(portSegment);
            }
        }
    }
}
