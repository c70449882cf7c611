/*
 * Builds a SonarLog from an indexed sonar database file. It first asks a SonarDBSerializer for the
 * channel list, then loads track points, sonar segments, headings and auto-gain data for each
 * channel by that channel's dbId. Each channel becomes a SonarLogChannel keyed by its
 * eSonarChannel value, so if two entries share a channel, only the later one is kept.
 */
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.SonarDB
{
    public class IndexedDBSonarLogReader
    {
        public static SonarLog ImportIndexedLogfile(string filename, bool useHeadings)
        {
            var reader = new SonarDBSerializer(filename, false);
            List<SonarDBSerializer.ChannelInfo> channelInfos = reader.LoadChannels();
            var channels = new Dictionary<eSonarChannel, SonarLogChannel>();
            foreach (var channelInfo in channelInfos)
            {
                var dataPoints = reader.LoadTrackPoints(channelInfo.dbId);
                var segments = reader.LoadSonarSegments(channelInfo.dbId, channelInfo.Channel);
                var headings = reader.LoadHeadings(channelInfo.dbId);
                var autoGain = reader.LoadAutoGain(channelInfo.dbId);
                channels[channelInfo.Channel] = new SonarLogChannel(channelInfo.dbId, channelInfo.Channel,
                    channelInfo.Frequency, dataPoints, segments, headings, autoGain, useHeadings);
            }
            return new SonarLog(filename, channels);
        }
    }
}
