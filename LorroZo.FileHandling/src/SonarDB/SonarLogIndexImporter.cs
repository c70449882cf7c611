/*
 * Builds a sonar index database file for a log. It imports every distinct file named by the
 * channel list with track points and sonar on, and drops channels with too few track points. It
 * writes metadata and, per segment, channel rows, auto-gain and headings into a temporary file,
 * which then replaces the final .idx file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.NativeImporters.PingConsumers;
using LorroZo.FileHandling.Utils;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.SonarDB
{
    public class SonarLogIndexImporter
    {
        public static string ImportSonarLogToSonarDb(string originalFilename,
                                                     IEnumerable<TrackChannelInfo> channelInfo,
                                                     sonar_log_import_options profile,
                                                     DateTimeOffset trackStartTime)
        {
            // Distinct file names in first-seen order, so a file shared by several channels is
            // imported once.
            var filenames = new List<string>();
            foreach (var channel in channelInfo.Where(channel => 
                                                          !filenames.Contains(channel.Filename)))
                filenames.Add(channel.Filename);
            var channels = NativeSonarLogImporter.ImportSonarLogFiles(filenames, profile,
                                                                      true, true, null);
            var trackpointCounts = new Dictionary<eSonarType, int>();
            var maxTrackPointCount = int.MinValue;
            foreach (var pair in channels)
            {
                var count = pair.Value.TrackPointImporter.TrackPoints.Count;
                trackpointCounts[pair.Key] = count;
                maxTrackPointCount = Math.Max(maxTrackPointCount, count);
            }

            // Channels with under a quarter of the largest track point count are removed; with a
            // maximum of 1000, a channel with 240 is dropped and one with 250 is kept.
            foreach (var kvp in trackpointCounts.Where(kvp => 
                                                           (float) kvp.Value / maxTrackPointCount < .25f))
                channels.Remove(kvp.Key);

            // Also reached when no file produced any ping.
            if (channels.Count == 0) throw new Exception("No valid data found in log file.");

            // Writing goes to a temporary name, so an existing .idx is replaced only after every
            // insert has finished.
            var tempfilename = originalFilename + ".idx_";
            var finalFilename = originalFilename + ".idx";
            if (File.Exists(tempfilename)) File.Delete(tempfilename);
            var serializer = new SonarDBSerializer(tempfilename, true);
            var metaData = new SonarDBMetaData
            {
                TrackStartTime = trackStartTime,
            };
            serializer.InsertMetaData(metaData);
            foreach (var kvp in channels)
            {
                var cinf = kvp.Value;
                var segments = cinf.SonarDbImporter.ChannelSegments;
                if (segments == null) continue;
                // Each segment gets its own channel row carrying the channel's full track point
                // list, and auto-gain and headings are inserted again for every row.
                foreach (var segmentPair in segments)
                {
                    var siId = serializer.InsertSonarChannel(segmentPair.Key, cinf.Frequency,
                                                             segmentPair.Value, cinf.TrackPointImporter.TrackPoints);
                    if (cinf.AutoGainImporter != null)
                        serializer.InsertAutoGain(siId, cinf.AutoGainImporter?.create_sidescan_auto_gain());
                    // Headings are stored only when there are at least two.
                    if ((cinf.HeadingImporter != null) 
                     && (cinf.HeadingImporter.headings.Count > 1))
                        serializer.InsertHeadings(siId, cinf.HeadingImporter.headings);
                }
            }

            // A full collection and a wait for finalizers run before the temporary file is moved
            // into place.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (File.Exists(finalFilename)) File.Delete(finalFilename);
            File.Move(tempfilename, finalFilename);
            return finalFilename;
        }
    }

    
}
