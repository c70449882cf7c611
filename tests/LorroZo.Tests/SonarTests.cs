/*
 * Checks the sonar import path end to end. Each test writes a small log through TestFiles, then
 * either builds an .idx with ImportToIdx or drives NativeSonarLogImporter and SonarDBSerializer
 * directly. The result is read back through IndexedDBSonarLogReader or the serializer.
 * Interpolation, transducer offsets, channel listing and swapping, segment storage, sidescan
 * splitting and format rejection are each checked against values worked out from the TestFiles
 * track. Tests that fetch ping bytes go through the static sonar_image_reader_manager and clear
 * its readers at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.SonarDB;
using LorroZo.Models.Sonar;
using Xunit;
using static LorroZo.Tests.AssetFileTests;

namespace LorroZo.Tests
{
    public class SonarTests
    {
        /// <summary>
        /// Every format the importer accepts: written from its reader's field order, indexed into a
        /// new .idx as ImportAssetsViewModel does, then opened as a SonarLog and replayed.
        /// </summary>
        [Theory]
        [InlineData("sl2", 304.8, true, true)]
        [InlineData("sl3", 304.8, true, true)]
        [InlineData("slg", 304.8, false, true)]
        [InlineData("slg2", 304.8, false, true)]
        [InlineData("dat", 300.0, true, true)]
        [InlineData("xtf", 304.8, true, false)]
        [InlineData("log", 304.8, false, true)]
        [InlineData("tsl2", 305.0, true, true)]
        public void SonarLogIndexesAndReplaysTrack(string kind, double depthCm, bool hasHeadings, bool rawPingBytes)
        {
            // Each case writes into its own new directory, so the theory cases never share files.
            var log = TestFiles.SonarLog(kind, TestFiles.NewDir());
            var idx = TestFiles.ImportToIdx(log);

            var sonarLog = IndexedDBSonarLogReader.ImportIndexedLogfile(idx, true);
            var channel = sonarLog.PrimarySonarLog;
            Assert.NotNull(channel);
            // There is one track point per ping, 14 in all; the slg writer adds a fifteenth row
            // that must not appear here.
            Assert.Equal(TestFiles.N, channel.TrackPoints.Count);
            var metrics = channel.TrackMetrics;
            const int t = 27500;                                    // between pings 5 and 6
            // Pings 5 and 6 lie at 25000 and 30000 ms, so 27500 is halfway and the position should
            // be half a 0.0002° step past ping 5: 50.0011 and 10.0011.
            var position = metrics.PositionAtTime(t);
            Near(TestFiles.Lat(5) + 0.0001, position.Latitude, 3e-5);
            Near(TestFiles.Lon(5) + 0.0001, position.Longitude, 3e-5);
            // depthCm is the depth each format stores: DepthFt 10 ft is 304.8 cm, tsl2 writes 305
            // cm directly, and dat is expected to give 300 cm.
            Near(depthCm, metrics.DepthAtTime(t), 1.5);
            var east = Math.Cos(TestFiles.Rad(50));                 // a degree of longitude against one of latitude
            // 0.0002° of latitude at 111250 m per degree is 22.25 m, and the longitude step adds
            // cos 50° of that sideways, so sqrt(1 + 0.413) × 22.25 ≈ 26.45 m per 5 s.
            Near(0.0002 * 111250 * Math.Sqrt(1 + east * east) / 5, metrics.SpeedAtTime(t), 0.4); // about 5.3 m/s
            // HeadingDeg(5) is 359.25 and HeadingDeg(6) is 0.25, so the expected 359.75 comes out
            // only if interpolation wraps across north; a plain average would give 179.75.
            if (hasHeadings)
                Near(TestFiles.HeadingDeg(5) + 0.5, metrics.HeadingAtTime(t), 0.2);
            else
                Near(Math.Atan(east) * 180 / Math.PI, metrics.HeadingOrCogAtTime(t, true), 2);   // the course, about 33 degrees

            // With a single channel, all N pings are expected in the first index segment.
            var segment = channel.SonarFileIndexEntries.First();
            var bytes = sonar_image_reader_manager.get_image_reader(channel.Channel, idx).read_bytes_for_segment(segment);
            Assert.Equal(TestFiles.N, segment.PingCount);
            // The reader returns the segment's pings back to back, PingLength bytes each.
            Assert.Equal(segment.PingCount * segment.PingLength, bytes.Length);
            if (rawPingBytes)
                Assert.Equal(TestFiles.Ping(1), bytes.Skip(segment.PingLength).Take(segment.PingLength));
            else    // xtf: each ping scaled over its own range, 1 and 2 bytes per sample alike
                foreach (var side in sonarLog.TrackChannels.Values.Select(c => c.SonarFileIndexEntries[0]))
                {
                    var ping = sonar_image_reader_manager.get_image_reader(side.Channel, idx).read_bytes_for_segment(side).Take(side.PingLength).ToList();
                    Assert.Equal(new byte[] { 0, 255 }, new[] { ping.Min(), ping.Max() });
                }
            // The manager is reached only through static calls, so its readers are cleared before
            // another test opens its own idx.
            sonar_image_reader_manager.clear_image_readers();
        }

        /// <summary>By the log's headings where it has them, otherwise by the course of the track.</summary>
        [Theory]
        [InlineData("sl2", true)]
        [InlineData("slg2", false)]
        public void TransducerOffsetsMoveTrackPointsAlongAndAcrossHeading(string kind, bool hasHeadings)
        {
            var log = TestFiles.SonarLog(kind, TestFiles.NewDir());
            // 1000 cm fore-aft and 500 cm port-starboard are 10 m and 5 m.
            var options = new sonar_log_import_options { TransducerForeAftCM = 1000, TransducerPortStarboardCM = 500 };
            // The same file is imported twice, once with default options, and only the first track
            // point of the first channel is compared.
            var plain = NativeSonarLogImporter.ImportSonarLogFile(log, new sonar_log_import_options(), true, false).Values.First().TrackPointImporter.TrackPoints[0];
            var moved = NativeSonarLogImporter.ImportSonarLogFile(log, options, true, false).Values.First().TrackPointImporter.TrackPoints[0];

            // sl2 carries 354.25° at ping 0; slg2 carries none, so the course atan(cos 50°) is
            // used instead.
            var heading = hasHeadings ? TestFiles.Rad(TestFiles.HeadingDeg(0)) : Math.Atan(Math.Cos(TestFiles.Rad(50)));
            // The expected point steps 10 m against the heading, then 5 m at heading plus 90°, and
            // the moved point must land within 0.5 m of it.
            var expected = LorroZo.Core.Geo.Operations.DistanceCalculations.PositionAtDistanceAndBearing(
                LorroZo.Core.Geo.Operations.DistanceCalculations.PositionAtDistanceAndBearing(plain, -10, heading), 5, heading + Math.PI / 2);
            Near(0, LorroZo.Core.Geo.Operations.DistanceCalculations.DistancePointToPointMetres(expected, moved), 0.5);
            // sqrt(10² + 5²) ≈ 11.18 m checks the size of the shift on its own, whatever its
            // direction.
            Near(11.2, LorroZo.Core.Geo.Operations.DistanceCalculations.DistancePointToPointMetres(plain, moved), 0.1);
        }

        [Fact]
        public void Sl3IndexKeepsStartTimeFromFileHeader()
        {
            var idx = TestFiles.ImportToIdx(TestFiles.SonarLog("sl3", TestFiles.NewDir()));
            // Every sl3 record carries Sl3Start as Unix seconds, and the stored TrackStartTime
            // must equal it.
            Assert.Equal(TestFiles.Sl3Start, new SonarDBSerializer(idx, false).LoadMetaData().TrackStartTime);
        }

        [Fact]
        public void LoadChannelsListsEachChannel()
        {
            // Channels 0 and 2 are interleaved ping by ping in one sl2 file.
            var idx = TestFiles.ImportToIdx(TestFiles.SonarLog("sl2", TestFiles.NewDir(), 0, 2));
            var serializer = new SonarDBSerializer(idx, false);

            var channels = serializer.LoadChannels();
            // The channel numbers 0 and 2 written to the file must come back as Primary and
            // Downscan.
            Assert.Equal(new[] { (int)eSonarChannel.Primary, (int)eSonarChannel.Downscan }, channels.Select(c => (int)c.Channel).OrderBy(c => c));
            Assert.All(channels, c => Assert.Equal(0, c.StartTimeMs));
            // Both channels end at the 14th ping, 13 × 5000 = 65000 ms.
            Assert.All(channels, c => Assert.Equal(TestFiles.TimeMs(TestFiles.N - 1), c.EndTimeMs));
            Assert.All(channels, c => Assert.Equal(TestFiles.N, serializer.LoadHeadings(c.dbId).Count));
        }

        [Fact]
        public void SwapSidescanChannelsExchangesPortAndStarboard()
        {
            var idx = TestFiles.ImportToIdx(TestFiles.SonarLog("xtf", TestFiles.NewDir()));
            var serializer = new SonarDBSerializer(idx, false);
            var before = serializer.LoadChannels();
            // The row ids are taken before the swap so the test can show that only the channel
            // labels move.
            var port = before.Single(c => c.Channel == eSonarChannel.Port).dbId;
            var starboard = before.Single(c => c.Channel == eSonarChannel.Starboard).dbId;

            serializer.SwapSidescanChannels();

            var after = serializer.LoadChannels();
            // Each row keeps its dbId; only the Port and Starboard labels trade places.
            Assert.Equal(eSonarChannel.Starboard, after.Single(c => c.dbId == port).Channel);
            Assert.Equal(eSonarChannel.Port, after.Single(c => c.dbId == starboard).Channel);
            var sonarLog = IndexedDBSonarLogReader.ImportIndexedLogfile(idx, true);
            // After the swap, the reader maps the row that was port to SidescanRight.
            Assert.Equal(port, sonarLog.TrackChannels[eSonarChannel.SidescanRight].IdxChannelId);
        }

        [Fact]
        public void SegmentPingTimesStayWithTheirSegmentAfterAnEmptyOneIsSkipped()
        {
            // Writes straight to a new idx path without importing any log.
            var serializer = new SonarDBSerializer(Path.Combine(TestFiles.NewDir(), "s.idx"), true);
            // Each segment holds one zeroed ping of the given length at time t; a length of 0
            // makes an empty segment.
            SonarDBSegmentInfo Seg(int t, int length) => new SonarDBSegmentInfo
                { StartTimeMs = t, EndTimeMs = t, PingLength = length, PingCount = 1, PingTimes = { Tuple.Create(0, t) }, PingData = { new byte[length] } };
            var id = serializer.InsertSonarChannel(eSonarChannel.Primary, 200,
                new List<SonarDBSegmentInfo> { Seg(0, 8), Seg(1000, 0), Seg(2000, 8) }, new List<SonarLogDataPoint>());
            // The 1000 ms segment has no bytes and is dropped, and the survivors must keep their
            // own times 0 and 2000 rather than shift to 0 and 1000.
            Assert.Equal(new[] { 0, 2000 }, serializer.LoadSonarSegments(id, eSonarChannel.Primary).Select(s => s.PingTimes.Single().Item2));
        }

        [Fact]
        public void Sl2CompositeSidescanSplitsIntoTwoSidesWithAutoGain()
        {
            // Channel 5 is written as the only channel, and the reader is expected to split each
            // of its pings into a left and a right side.
            var idx = TestFiles.ImportToIdx(TestFiles.SonarLog("sl2", TestFiles.NewDir(), 5));
            var sonarLog = IndexedDBSonarLogReader.ImportIndexedLogfile(idx, true);
            foreach (var side in new[] { eSonarChannel.SidescanLeft, eSonarChannel.SidescanRight })
            {
                // Each side gets half of the 46 samples, 23.
                Assert.Equal(TestFiles.PingLen / 2, sonarLog.TrackChannels[side].SonarFileIndexEntries[0].PingLength);
                // Both sides must have AutoGain built with a lookup table.
                Assert.NotNull(sonarLog.TrackChannels[side].AutoGain?.normalized_value_lookup_table);
            }
            var port = sonarLog.TrackChannels[eSonarChannel.SidescanLeft].SonarFileIndexEntries[0];   // the first half, nearest sample first
            Assert.Equal(TestFiles.Ping(0).Take(port.PingLength).Reverse(), sonar_image_reader_manager.get_image_reader(port.Channel, idx).read_bytes_for_segment(port).Take(port.PingLength));
            sonar_image_reader_manager.clear_image_readers();
        }

        [Fact]
        public void LowrancePingIndexForDepthCountsFromUpperLimit()
        {
            // 15 m is halfway from the upper limit 10 to the lower limit 20, and halfway through
            // 100 samples is index 50.
            var ping = new LorroZo.FileHandling.NativeImporters.PingReaders.LowrancePingData(eSonarType.Primary)
                { ping_bytes = new byte[100], ping_length = 100, upper_limit = 10, lower_limit = 20, is_initialized = true };
            Assert.Equal(50, ping.index_for_depth_m(15));
        }

        [Fact]
        public void UnsupportedSonarLogExtensionIsRejected()
        {
            // A .rsd file with text content must be refused with an "Unsupported" message rather
            // than fail with a NullReferenceException while parsing.
            var path = TestFiles.Write("log.rsd", "not a sonar log");
            var ex = Assert.ThrowsAny<Exception>(() =>
                NativeSonarLogImporter.ImportSonarLogFile(path, new sonar_log_import_options(), true, true));
            Assert.IsNotType<NullReferenceException>(ex);
            Assert.Contains("Unsupported", ex.Message);
        }
    }
}
