/*
 * Turns native sonar log files into per-channel importers, and each importer passes every ping of
 * its channel to consumers for track points, headings, sonar index segments and auto-gain.
 * ImportSonarLogFile picks the file list by extension and hands it to ImportSonarLogFiles. That
 * method reads pings through a reader from NativeSonarLogReaderFactory and creates a
 * ChannelImporter on the first ping of each channel. It then shifts track points by the transducer
 * offsets and calls Completed on every importer. StartTimeForSonarLog is separate and estimates
 * when a log began.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroZo.Core;
using LorroZo.Core.Geo.Operations;
using LorroZo.FileHandling.NativeImporters.BottomClassification;
using LorroZo.FileHandling.NativeImporters.LogFileReaders;
using LorroZo.FileHandling.NativeImporters.PingConsumers;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.FileHandling.Utils;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters
{
    public static class NativeSonarLogImporter
    {
        /// <summary>
        /// File names, compared upper-cased, that are collected from a .dat file's companion
        /// folder.
        /// </summary>
        private static readonly List<string> _hbSonarFiles = new List<string>
        {
            "B000.SON",
            "B001.SON",
            "B002.SON",
            "B003.SON",
            "B004.SON"
        };

        /// <summary>
        /// Only .sl3 and .slg files are asked for their own start time, and a reader failure is
        /// swallowed. Otherwise, or when nothing was read, the start is the last write time minus
        /// maximumOffsetMs; 60000 puts it one minute before the last write.
        /// </summary>
        public static DateTimeOffset StartTimeForSonarLog(string fullFilename, int maximumOffsetMs)
        {

            DateTimeOffset firstPingUtc = DateTimeOffset.MinValue;
            if (Path.GetExtension(fullFilename)?.ToLower() == ".sl3")
            {
                try
                {
                    firstPingUtc = native_sl3_log_reader.AbsoluteFileStartTime(fullFilename);
                }
                catch (Exception) { }
            }
            else if (Path.GetExtension(fullFilename)?.ToLower() == ".slg")
            {
                try
                {
                    firstPingUtc = native_slg_log_reader.AbsoluteFileStartTime(fullFilename);
                }
                catch (Exception) { }
            }

            // DateTimeOffset.MinValue marks that no start time was read.
            if (firstPingUtc == DateTimeOffset.MinValue)
                firstPingUtc = File.GetLastWriteTimeUtc(fullFilename).AddMilliseconds(-1 * maximumOffsetMs);
            return firstPingUtc;
        }

        public static Dictionary<eSonarType, ChannelImporter> ImportSonarLogFile(
            string filename, sonar_log_import_options profile,
            bool importTrackpoints, bool importSonar, 
            file_progress_callback progressCallback = null)
        {
            // ToLower makes the extension match case-insensitive. An extension that matches
            // neither branch ends in the exception below.
            var extension = System.IO.Path.GetExtension(filename)?.ToLower();
            // For log.dat the pings come from the B00x.SON files in a folder named log beside it;
            // other files in that folder are ignored.
            if (extension == ".dat")
                return ImportSonarLogFiles(Directory.GetFiles(
                          Path.Combine(Path.GetDirectoryName(filename), System.IO.Path.GetFileNameWithoutExtension(filename)))
                      .Where(p => (!string.IsNullOrEmpty(p)
                                && _hbSonarFiles.Contains(
                                    Path.GetFileName(p).ToUpper()))),
                                           profile,
                                           importTrackpoints, importSonar, progressCallback);

            if ((extension == ".sl2") || 
                (extension == ".slg") ||
                (extension == ".sl3") || 
                (extension == ".xtf") || 
                (extension == ".tsl2") || 
                (extension == ".log"))
                return ImportSonarLogFiles(new List<string>(new []{filename}), 
                                           profile,
                                           importTrackpoints, importSonar,
                                           progressCallback);
            throw new Exception(extension + ": Unsupported file type");
        }

        /// <summary>
        /// All files feed one dictionary. A channel seen in several files therefore gets a single
        /// importer, and its Filename and Frequency come from the first ping of that channel.
        /// Hardness is always requested for the track points.
        /// </summary>
        internal static Dictionary<eSonarType, ChannelImporter> ImportSonarLogFiles(
            IEnumerable<string> fullFilenames,
            sonar_log_import_options options,
            bool importTrackpoints, bool importSonar,
            file_progress_callback progressCallback)
        {
            
            var channelImporters = new Dictionary<eSonarType, ChannelImporter>();
            var fileProgress = new file_progress();

            foreach (var fullFilename in fullFilenames)
            {
                fileProgress.task_name = "Indexing file " + Path.GetFileName(fullFilename);
                var logReader = NativeSonarLogReaderFactory.CreateLogReaderForFile(fullFilename, options);

                foreach (var ping in logReader)
                {
                    var channel = ping.channel;
                    if (!channelImporters.TryGetValue(channel, out var importer))
                    {
                        importer = new ChannelImporter(channel, fullFilename, 
                                                       ping.frequency, importTrackpoints, 
                                                       importSonar, true);
                        channelImporters[channel] = importer;
                    }

                    importer.process_ping(ping);
                    // With a callback, progress is reported after every ping, using the reader's
                    // own Progress value.
                    if (progressCallback == null) continue;
                    fileProgress.task_percent = logReader.Progress;
                    progressCallback(fileProgress);
                }
            }

            // The transducer offsets move each track point along the heading (fore/aft) and across
            // it (port/starboard), as the older track metrics did: by the log's headings where it
            // has more than ten, otherwise by the course between the neighbouring track points.
            foreach (var importer in channelImporters.Values.Where(i => i.TrackPointImporter != null && options != null &&
                         (options.TransducerForeAftCM != 0 || options.TransducerPortStarboardCM != 0)))
            {
                // Neighbours are read from this copy, so bearings come from the original positions
                // and not from points already shifted earlier in the loop. At the first and last
                // point, the missing neighbour is replaced by the point itself.
                var track = importer.TrackPointImporter.TrackPoints.ToList();
                for (var i = 0; i < track.Count; i++)
                {
                    var before = track[Math.Max(i - 1, 0)];
                    var after = track[Math.Min(i + 1, track.Count - 1)];
                    // HeadingImporter is set whenever TrackPointImporter is, so it is not null
                    // here. The bearing in degrees is converted to radians, the unit passed to
                    // PositionAtDistanceAndBearing below.
                    var heading = importer.HeadingImporter.headings.Count > 10 ? track[i].Heading : Math.PI / 180 *
                        DistanceCalculations.bearing_point_to_point_degrees(before.Latitude, before.Longitude, after.Latitude, after.Longitude);
                    // The fore/aft offset is negated and turned from centimetres into metres, so
                    // 150 cm moves the point 1.5 m opposite the heading. The port/starboard offset
                    // then moves it along the heading plus 90 degrees.
                    var p = DistanceCalculations.PositionAtDistanceAndBearing(track[i], -options.TransducerForeAftCM / 100.0, heading);
                    p = DistanceCalculations.PositionAtDistanceAndBearing(p, options.TransducerPortStarboardCM / 100.0, heading + Math.PI / 2);
                    // Only latitude and longitude change; depth, time, heading and hardness values
                    // are carried over.
                    importer.TrackPointImporter.TrackPoints[i] = new SonarLogDataPoint(p.Latitude, p.Longitude,
                        track[i].DepthCm, track[i].TimeOffsetMs, track[i].Heading, track[i].HardnessValues);
                }
            }

            // Completed runs only after the offsets have been written into the track points.
            foreach (var importer in channelImporters.Values)
                importer.Completed();

            return channelImporters;
            
        }

        /// <summary>
        /// Passes each ping to its consumers in the order they were added: track points, headings,
        /// sonar index, auto-gain. A heading importer is added under sonar only when track points
        /// are off, so there is at most one.
        /// </summary>
        public class ChannelImporter
        {
            private readonly List<IPingConsumer> _pingConsumers;

            public string Filename { get; }
            public eSonarType SonarChannel { get; }
            public int Frequency { get; }


            public ChannelImporter(eSonarType channel, string filename, int frequency,
                                   bool trackPoints = true, bool sonar = false,
                                   bool hardness = false)
            {
                SonarChannel = channel;
                Filename = filename;
                Frequency = frequency;
                _pingConsumers = new List<IPingConsumer>();
                if (trackPoints)
                {
                    // A hardness calculator is attached only when hardness is requested; otherwise
                    // null is passed.
                    TrackPointImporter = new TrackPointImporter(hardness
                                                                    ? new hardness_calculator()
                                                                    : null);
                    _pingConsumers.Add(TrackPointImporter);
                    HeadingImporter =
                        new HeadingImporter(channel);
                    _pingConsumers.Add(HeadingImporter);
                }

                if (sonar)
                {
                    SonarDbImporter = SonarIndexDBImporterFactory.CreateImporter(channel);
                    _pingConsumers.Add(SonarDbImporter);
                    AutoGainImporter = sidescan_auto_gain_factory.create_sidescan_auto_gain(channel);
                    _pingConsumers.Add(AutoGainImporter);
                    if (!trackPoints)
                    {
                        HeadingImporter =
                            new HeadingImporter(channel);
                        _pingConsumers.Add(HeadingImporter);
                    }
                }
            }
            public SonarIndexDBImporter SonarDbImporter { get; }
            public TrackPointImporter TrackPointImporter { get; }
            public sidescan_auto_gain_importer AutoGainImporter { get; }
            public HeadingImporter HeadingImporter { get; }


            public void process_ping(PingData ping)
            {
                // Null entries in the consumer list are skipped here and in Completed.
                foreach (var consumer in _pingConsumers)
                    consumer?.process_ping(ping);
            }

            public void Completed()
            {
                foreach (var consumer in _pingConsumers)
                    consumer?.Completed();
            }
        }
    }
}
