/*
 * xUnit tests that write small files in each supported format, import them and check positions,
 * depths, symbols, times, route sharing and trail segmentation. The USR and GPX tests also export
 * assets and read them back. Further tests cover CSV previews and unit conversion, duplicate
 * detection for waypoints, routes and trails, and a small SQLite table round trip. The helpers Wpt
 * and TrailOf build assets with fixed times and predictable coordinates, so expected values can be
 * worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LorroZo.Core.Geo.Display;
using LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth;
using LorroZo.FileHandling.GPX;
using LorroZo.FileHandling.Lowrance;
using LorroZo.FileHandling.SQLite;
using LorroZo.FileHandling.TextFileImporters;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using Xunit;
using Symbol = LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceWaypointSymbol;

namespace LorroZo.Tests
{
    public class AssetFileTests
    {
        /// <summary>
        /// Every waypoint gets the same UTC time, 10:00 on 1 May 2020, and a description of "d-"
        /// plus its name. The fixed time lets round-trip tests compare times exactly.
        /// </summary>
        static Waypoint Wpt(string name, double lat, double lon, int symbol = 0, int colour = 0, double depthCm = 0) =>
            new Waypoint(name, Guid.NewGuid(), null)
            {
                Latitude = lat, Longitude = lon, Symbol = (Symbol)symbol, Colour = colour, DepthCm = depthCm,
                Time = new DateTimeOffset(2020, 5, 1, 10, 0, 0, TimeSpan.Zero), Description = "d-" + name
            };

        /// <summary>
        /// The bounds of Assert.InRange are inclusive, so Near(304.8, x, 1) accepts any x from
        /// 303.8 to 305.8.
        /// </summary>
        internal static void Near(double expected, double actual, double tolerance) =>
            Assert.InRange(actual, expected - tolerance, expected + tolerance);

        /// <summary>
        /// The counter k is shared across segments, so points are numbered through the whole trail.
        /// For example, TrailOf("T", 3, 2) gives latitudes 50.001 to 50.005 and times t0+10s to
        /// t0+50s, all at longitude 10.0 with depth 250.
        /// </summary>
        static Trail TrailOf(string name, params int[] segmentLengths)
        {
            var t0 = new DateTimeOffset(2020, 5, 1, 10, 0, 0, TimeSpan.Zero);
            int k = 0;
            var segments = segmentLengths.Select(n => Enumerable.Range(0, n)
                .Select(i => new TrailPoint(t0.AddSeconds(10 * ++k), 50 + k * 0.001, 10.0, 250f, null)).ToList()).ToList();
            return new Trail(name, Guid.NewGuid(), segments, null) { Visible = true, Description = "trail" };
        }

        // ---------------- USR ----------------

        [Theory]
        [InlineData(3)]
        [InlineData(2)]
        public void Usr3ImportReadsWaypointsRouteIconAndTrailSegments(short version)
        {
            var file = LowranceUsrImporter.ImportUsrFile(TestFiles.Usr3(Path.Combine(TestFiles.NewDir(), "v3.usr"), version));

            Assert.Equal(version, file.MajorVersion);
            var a = file.Waypoints.Single(w => w.Name == "A");
            Assert.Equal(50.0, a.Latitude, 4);
            Assert.Equal(10.0, a.Longitude, 4);
            Assert.Equal(2, a.Colour);
            // 10 feet is 10 × 30.48 = 304.8 cm, checked to within 1 cm.
            Near(304.8, a.DepthCm, 1);                   // the v3 float depth or the v2 integer one, in feet
            var route = Assert.Single(file.Routes);
            Assert.Same(a, route.Waypoints[0]);          // a route point equal to a waypoint reuses it
            Assert.True(route.Waypoints[1].IsRoutePointOnly);
            Assert.Equal(4, file.Waypoints.Count);       // A, B, route-only R and the icon
            var trail = Assert.Single(file.Trails);
            Assert.Equal(new[] { 3, 2 }, trail.TrailSegments.Select(s => s.Count));   // the hidden point splits it
            // The second point of the second segment is the fifth visible point, at latitude
            // 50.005.
            Assert.Equal(50.005, trail.TrailSegments[1][1].Latitude, 4);
        }

        [Fact]
        public void Usr5ImportReadsSymbolColourDepthRouteByGuidAndTrailFlags()
        {
            // This file is matched by GUID rather than by name, and both the route order and the
            // trail points are checked through those GUIDs and coordinates.
            var file = LowranceUsrImporter.ImportUsrFile(TestFiles.Usr5(Path.Combine(TestFiles.NewDir(), "v5.usr")));

            Assert.Equal(5, file.MajorVersion);
            Assert.Equal(1234u, file.SerialNumber);
            Assert.True(file.Extent.Contains(50.0, 10.0));
            var a = file.Waypoints.Single(w => w.GUID == TestFiles.UsrGuidA);
            Assert.Equal((Symbol)7, a.Symbol);
            Assert.Equal(3, a.Colour);
            Near(304.8, a.DepthCm, 1);
            Assert.Equal(50.0, a.Latitude, 4);
            Assert.Equal(new[] { TestFiles.UsrGuidA, TestFiles.UsrGuidB }, file.Routes.Single().Waypoints.Select(w => w.GUID));
            var trail = file.Trails.Single();
            Assert.Equal(new[] { 2, 2 }, trail.TrailSegments.Select(s => s.Count));
            Assert.Equal(50.003, trail.TrailSegments[1][1].Latitude, 5);
            Assert.Equal(10.0, trail.TrailSegments[1][1].Longitude, 5);
            // Unlike the v3 trails, whose points get zero depth, this trail point is expected to
            // carry a depth of 10 feet, or 304.8 cm.
            Near(304.8, trail.TrailSegments[0][0].Depth, 1);
        }

        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        public void UsrExportReadsBackWithSymbolColourRouteAndTrail(short version)
        {
            // Waypoint A carries a depth of 500 cm, a non-default symbol and a non-default colour,
            // so the read-back can show that each of them survives export.
            var a = Wpt("A", 50.0, 10.0, symbol: 7, colour: 3, depthCm: 500);
            var b = Wpt("B", 50.1, 10.1, symbol: 2, colour: 5);
            var routeOnly = Wpt("R", 50.2, 10.2);
            routeOnly.IsRoutePointOnly = true;
            var route = new Route("Route1", Guid.NewGuid(), new[] { a, routeOnly, b }, null) { Visible = true };
            var trail = TrailOf("Trail1", 3, 2);
            // The lambda returns seq and then increments it, giving 100, 101 and so on. Because
            // the closure captures seq, numbering continues across both exporter calls below.
            long seq = 100;
            var path = Path.Combine(TestFiles.NewDir(), "out.usr");

            new LowranceUsr4Exporter(new List<Trail> { trail }, new List<Waypoint> { a, b, routeOnly }, new List<Route> { route },
                version, 4321u, () => seq++).WriteFile(path);
            var file = LowranceUsrImporter.ImportUsrFile(path);

            Assert.Equal(version, file.MajorVersion);
            var a2 = file.Waypoints.Single(w => w.Name == "A");
            Assert.Equal((Symbol)7, a2.Symbol);
            Assert.Equal(3, a2.Colour);
            Assert.Equal((Symbol)2, file.Waypoints.Single(w => w.Name == "B").Symbol);
            Near(500, a2.DepthCm, 1);
            Near(50.0, a2.Latitude, 3e-6);              // within half a Mercator metre
            Assert.True(file.Waypoints.Single(w => w.Name == "R").IsRoutePointOnly);
            Assert.Equal(new[] { "A", "R", "B" }, file.Routes.Single().Waypoints.Select(w => w.Name));
            var trail2 = file.Trails.Single();
            Assert.Equal(new[] { 3, 2 }, trail2.TrailSegments.Select(s => s.Count));
            // The fifth trail point has latitude 50.005 and must survive the export to six decimal
            // places.
            Assert.Equal(trail.TrailPoints[4].Latitude, trail2.TrailPoints[4].Latitude, 6);
            // The trail depth of 250 cm from TrailOf must come back within 1 cm.
            Near(250, trail2.TrailPoints[0].Depth, 1);

            // A route read from the file, given a new point, is written again.
            var c = Wpt("C", 50.3, 10.3);
            // The route being extended is the one just imported. The new point C is also added to
            // the waypoint list passed to the second export.
            file.Routes.Single().AddRoutePoints(new[] { c });
            new LowranceUsr4Exporter(new List<Trail>(), file.Waypoints.Concat(new[] { c }).ToList(), file.Routes.ToList(),
                version, 4321u, () => seq++).WriteFile(path);
            Assert.Equal(new[] { "A", "R", "B", "C" }, LowranceUsrImporter.ImportUsrFile(path).Routes.Single().Waypoints.Select(w => w.Name));
        }

        [Fact]
        public void UsrImportRejectsUnsupportedVersion()
        {
            // The file holds only 8 bytes: a version short of 7, another short and an Int32 zero.
            // The assertions expect the import to throw with a message naming the version as
            // unsupported.
            var path = TestFiles.WriteBinary(Path.Combine(TestFiles.NewDir(), "bad.usr"), w => { w.Write((short)7); w.Write((short)0); w.Write(0); });
            var ex = Assert.ThrowsAny<Exception>(() => LowranceUsrImporter.ImportUsrFile(path));
            Assert.Contains("not supported", ex.Message);
        }

        // ---------------- GPX ----------------

        const string Gpx = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""t"" xmlns=""http://www.topografix.com/GPX/1/1"" xmlns:gpxx=""http://www.garmin.com/xmlschemas/GpxExtensions/v3"">
  <wpt lat=""50.1"" lon=""10.1""><time>2020-05-01T10:00:00Z</time><name>Deep</name><depth>4.5</depth></wpt>
  <wpt lat=""50.2"" lon=""10.2""><name>Garmin</name><extensions><gpxx:WaypointExtension><gpxx:Depth>7.25</gpxx:Depth></gpxx:WaypointExtension></extensions></wpt>
  <wpt lat=""50.4"" lon=""10.4""><name>Hb</name><extensions><hb:depth xmlns:hb=""http://www.humminbird.com"">3.2</hb:depth></extensions></wpt>
  <rte><name>R1</name>
    <rtept lat=""50.1"" lon=""10.1""><name>Deep</name></rtept>
    <rtept lat=""50.3"" lon=""10.3""><name>Turn</name></rtept>
  </rte>
  <trk><name>T1</name>
    <trkseg><trkpt lat=""50.0"" lon=""10.0""><time>2020-05-01T10:00:00Z</time></trkpt><trkpt lat=""50.01"" lon=""10.0""><time>2020-05-01T10:01:00Z</time></trkpt></trkseg>
    <trkseg/><trkseg><trkpt lat=""50.02"" lon=""10.0""><time>2020-05-01T10:02:00Z</time></trkpt></trkseg>
  </trk>
</gpx>";

        [Fact]
        public void GpxImportReadsDepthsRouteAndTrackSegments()
        {
            // The three waypoints give their depths in three ways: a plain depth element, a Garmin
            // extension and a Humminbird extension. Each value is in metres and is expected back
            // in centimetres, for example 4.5 m as 450.
            var assets = GPXImporter.ReadFile(TestFiles.Write("a.gpx", Gpx));

            var wpts = assets.OfType<Waypoint>().ToList();
            var deep = wpts.Single(w => w.Name == "Deep");
            Assert.Equal(450, deep.DepthCm, 1);
            Assert.Equal(new DateTimeOffset(2020, 5, 1, 10, 0, 0, TimeSpan.Zero), deep.Time);
            Assert.Equal(725, wpts.Single(w => w.Name == "Garmin").DepthCm, 1);
            Assert.Equal(320, wpts.Single(w => w.Name == "Hb").DepthCm, 1);
            var route = assets.OfType<Route>().Single();
            // The first route point lies at the same position as Deep and is expected to be that
            // same object. The second, Turn, matches no waypoint and must be flagged route-only.
            Assert.Same(deep, route.Waypoints[0]);
            Assert.True(route.Waypoints[1].IsRoutePointOnly);
            var trail = assets.OfType<Trail>().Single();
            // The empty trkseg between the two filled segments must not produce a segment, so the
            // expected counts are 2 and 1 rather than 2, 0 and 1.
            Assert.Equal(new[] { 2, 1 }, trail.TrailSegments.Select(s => s.Count));
            Assert.Equal(50.01, trail.TrailSegments[0][1].Latitude, 6);
        }

        [Fact]
        public void GpxExportReadsBackWithoutRouteOnlyWaypoints()
        {
            var a = Wpt("A", 50.0, 10.0, symbol: 7, colour: 3);
            var r = Wpt("R", 50.2, 10.2);
            r.IsRoutePointOnly = true;
            var route = new Route("Route1", Guid.NewGuid(), new[] { a, r }, null);
            var trail = TrailOf("Trail1", 2, 2);
            var path = Path.Combine(TestFiles.NewDir(), "out.gpx");

            // R is written flagged route-only. The assertions expect A back as an ordinary
            // waypoint with its symbol, colour and time, and R still flagged route-only.
            GpxExporter.WriteFile(path, new[] { a, r }, new[] { route }, new[] { trail });
            var assets = GPXImporter.ReadFile(path);

            var a2 = assets.OfType<Waypoint>().Single(w => w.Name == "A");
            Assert.False(a2.IsRoutePointOnly);
            Assert.Equal(a.Symbol, a2.Symbol);
            Assert.Equal(a.Colour, a2.Colour);
            Assert.Equal(a.Time, a2.Time);
            Assert.True(assets.OfType<Waypoint>().Single(w => w.Name == "R").IsRoutePointOnly);
            Assert.Equal(new[] { "A", "R" }, assets.OfType<Route>().Single().Waypoints.Select(w => w.Name));
            var trail2 = assets.OfType<Trail>().Single();
            Assert.Equal(new[] { 2, 2 }, trail2.TrailSegments.Select(s => s.Count));
            // The fourth point has k = 4, so its time is t0 + 40 s, 10:00:40 UTC, which must
            // survive the round trip exactly.
            Assert.Equal(trail.TrailPoints[3].Time, trail2.TrailPoints[3].Time);
        }

        // ---------------- KML / KMZ ----------------

        const string Kml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2""><Document><Folder>
  <Placemark><name>P1</name><description>first</description><Point><coordinates>10.5,50.5,0</coordinates></Point></Placemark>
  <Placemark><name>L1</name><LineString><coordinates>10,50,0 10.1,50.1,0 200,95,0</coordinates></LineString></Placemark>
</Folder></Document></kml>";

        /// <summary>
        /// KML coordinates are ordered longitude, latitude, so "10.5,50.5" is latitude 50.5. The
        /// third LineString point, with latitude 95, is outside the valid range and is expected to
        /// be dropped, leaving two trail points.
        /// </summary>
        static void AssertKmlAssets(List<GPSAsset> assets)
        {
            var wpt = assets.OfType<Waypoint>().Single();
            Assert.Equal("P1", wpt.Name);
            Assert.Equal("first", wpt.Description);
            Assert.Equal(50.5, wpt.Latitude, 6);
            Assert.Equal(10.5, wpt.Longitude, 6);
            var trail = assets.OfType<Trail>().Single();
            Assert.Equal("L1", trail.Name);
            Assert.Equal(new[] { 50.0, 50.1 }, trail.TrailPoints.Select(p => Math.Round(p.Latitude, 6)));  // out of range dropped
        }

        [Fact]
        public void KmlAndKmzImportReadPointsAndLines()
        {
            AssertKmlAssets(KmlReader.ImportAssetsFromKMLFile(TestFiles.Write("a.kml", Kml)));

            var kmz = Path.Combine(TestFiles.NewDir(), "a.kmz");
            // The nested using blocks dispose the writer and then the archive, so the entry is
            // flushed and the zip is complete before it is imported.
            using (var zip = ZipFile.Open(kmz, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("doc.kml").Open()))
                writer.Write(Kml);
            AssertKmlAssets(KmlReader.ImportAssetsFromKMLFile(kmz));

            var noKml = Path.Combine(TestFiles.NewDir(), "b.kmz");
            using (var zip = ZipFile.Open(noKml, ZipArchiveMode.Create)) zip.CreateEntry("icon.png");
            // A KMZ archive that holds no KML entry is expected to throw with a "not recognized"
            // message.
            Assert.Contains("not recognized", Assert.ThrowsAny<Exception>(() => KmlReader.ImportAssetsFromKMLFile(noKml)).Message);
        }

        [Fact]
        public void KmlPasteParsesTextAndReturnsNullForNonKml()
        {
            AssertKmlAssets(KmlReader.ImportComponentsFromString(Kml));
            // Text that is not KML is expected to give null rather than an exception.
            Assert.Null(KmlReader.ImportComponentsFromString("this is <not kml"));
        }

        // ---------------- CSV ----------------

        [Fact]
        public void CsvPreviewReturnsRowsAndFieldCount()
        {
            var path = TestFiles.Write("p.csv", "lat,lon,depth\n50.1,10.1,3\n50.2,10.2,4\n50.3,10.3,5\n");
            // The file has a header and three data rows. With a last argument of 2, the expected
            // result is three rows: the header and the first two data rows.
            var rows = CsvFileImporter.TryLoadRows(path, new CsvImportOptions(), out var numFields, 2);
            Assert.Equal(3, numFields);
            Assert.Equal(new[] { "lat", "lon", "depth" }, rows[0]);
            Assert.Equal("50.1", rows[1][0]);
            Assert.Equal(3, rows.Count);
        }

        /// <summary>
        /// All three cases read a depth of 10. In feet that is 304.8 cm. In metres with positive
        /// depths turned off it becomes -1000 cm. In fathoms it is 10 × 6 × 30.48 = 1828.8 cm.
        /// </summary>
        [Theory]
        [InlineData(eCSVDepthUnits.Feet, true, 304.8)]
        [InlineData(eCSVDepthUnits.Metres, false, -1000)]
        [InlineData(eCSVDepthUnits.Fathoms, true, 1828.8)]
        public void CsvWaypointImportConvertsDepthUnitsAndSign(eCSVDepthUnits units, bool positive, double expectedCm)
        {
            // Row W2 has latitude 95 and is expected to be dropped, which is why exactly one
            // waypoint comes back.
            var path = TestFiles.Write("w.csv", "Name,Lat,Lon,Depth\nW1,50.5,10.5,10\nW2,95,10,1\n");
            var options = new CsvImportOptions
            {
                FileType = CsvImportOptions.eFileType.Waypoints, HasHeader = true, HasName = true, NameIndex = 0,
                LatitudeIndex = 1, LongitudeIndex = 2, HasDepth = true, DepthIndex = 3, DepthUnits = units, DepthsPositive = positive
            };
            var w = Assert.IsType<Waypoint>(Assert.Single(new CsvFileImporter(options).ImportAssetsFromFile(path)));  // lat 95 dropped
            Assert.Equal("W1", w.Name);
            Assert.Equal(50.5, w.Latitude, 6);
            Assert.Equal(expectedCm, w.DepthCm, 1);
        }

        [Fact]
        public void CsvTrailImportProjectsUtmAndSplitsTrailsByName()
        {
            // UTM 32N (EPSG 32632): easting 500000 is the 9 E meridian; northing 5538631 is 50 N
            var path = TestFiles.Write("t.csv",
                "5538631,500000,T1,2020-05-01T10:00:00\n5539631,500000,T1,2020-05-01T12:01:00+02:00\n5540631,500000,T2,no time\n");
            var options = new CsvImportOptions
            {
                FileType = CsvImportOptions.eFileType.Trails, EpsgCode = 32632, LatitudeIndex = 0, LongitudeIndex = 1,
                HasName = true, NameIndex = 2, HasTime = true, TimeIndex = 3
            };
            // Column 0 holds the northing and column 1 the easting, mapped to latitude and
            // longitude after projection from EPSG 32632. Points are grouped into trails by the
            // name in column 2.
            var trails = new CsvFileImporter(options).ImportAssetsFromFile(path).Cast<Trail>().ToList();

            Assert.Equal(new[] { "T1", "T2" }, trails.Select(t => t.Name));
            var p = trails[0].TrailPoints[0];
            Assert.Equal(50.0, p.Latitude, 2);
            Assert.Equal(9.0, p.Longitude, 3);
            // The second row's 12:01 at +02:00 is 10:01 UTC.
            Assert.Equal(new DateTimeOffset(2020, 5, 1, 10, 1, 0, TimeSpan.Zero), trails[0].TrailPoints[1].Time);
            Assert.InRange(trails[1].TrailPoints[0].Time, DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now);   // unreadable: now
        }

        [Fact]
        public void CsvImportOptionsCloneKeepsEveryOption()
        {
            var options = new CsvImportOptions
            {
                HasDepth = true, FileType = CsvImportOptions.eFileType.Waypoints, TimeDisplaySetting = eTimeDisplaySetting.Local,
                DepthUnits = eCSVDepthUnits.Feet, EpsgCode = 3857, DepthIndex = 5
            };
            // Each assertion checks an option that was set before cloning, so a clone that fell
            // back to defaults would fail.
            var clone = (CsvImportOptions)options.Clone();
            Assert.True(clone.HasDepth);
            Assert.Equal(CsvImportOptions.eFileType.Waypoints, clone.FileType);
            Assert.Equal(eTimeDisplaySetting.Local, clone.TimeDisplaySetting);
            Assert.Equal(3857, clone.EpsgCode);
            Assert.Equal(5, clone.DepthIndex);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CsvExportHeaderMatchesRowsAndReadsBack(bool hasDepth)
        {
            var a = Wpt("A", 50.25, 10.5, depthCm: 320);
            var path = Path.Combine(TestFiles.NewDir(), "out.csv");
            var export = new CsvExport_options
            {
                HasHeader = true, HasName = true, HasDataType = true, HasDescription = true, HasTime = true,
                HasDepth = hasDepth, DepthUnits = eCSVDepthUnits.Metres, TimeDisplaySetting = eTimeDisplaySetting.UTC
            };
            // The list mixes a waypoint, a two-point trail and a route with no points, so one file
            // holds more than one asset type.
            Assert.True(new CsvFileWriter(export, path).WriteAssets(new List<GPSAsset> { a, TrailOf("T", 2), new Route("R", Guid.NewGuid(), null) }));

            var rows = CsvFileImporter.TryLoadRows(path, new CsvImportOptions(), out _);
            Assert.Equal(5, rows.Count);
            Assert.All(rows, r => Assert.Equal(rows[0].Count, r.Count));
            // All rows, the header included, must have the same width: 7 columns with depth and 6
            // without.
            Assert.Equal(hasDepth ? 7 : 6, rows[0].Count);

            // With no depth column, the time and name indices each move down by one.
            var import = new CsvImportOptions
            {
                FileType = CsvImportOptions.eFileType.Waypoints, LatitudeIndex = 1, LongitudeIndex = 2,
                HasDepth = hasDepth, DepthIndex = 3, DepthUnits = eCSVDepthUnits.Metres,
                HasTime = true, TimeIndex = hasDepth ? 4 : 3, HasName = true, NameIndex = hasDepth ? 5 : 4
            };
            var back = new CsvFileImporter(import).ImportAssetsFromFile(path).Cast<Waypoint>().ToList();
            Assert.Equal(3, back.Count);
            // A row limit of 1 must return a single asset from the same file.
            Assert.Single(new CsvFileImporter(import).ImportAssetsFromFile(path, 1));   // the options preview's row limit
            Assert.Equal("A", back[0].Name);
            Assert.Equal(50.25, back[0].Latitude, 6);
            // The 320 cm depth is written as metres and read back as 320, or as 0 when no depth
            // column was written.
            Assert.Equal(hasDepth ? 320 : 0, back[0].DepthCm, 0);
            Assert.Equal(a.Time, back[0].Time);
        }

        // ---------------- duplicates, MBTiles ----------------

        [Fact]
        public void WaypointDuplicatesHonourLocationRangeNameAndDate()
        {
            var a = Wpt("Dock", 50.0, 10.0);
            var same = Wpt("dock", 50.0, 10.0);
            var near = Wpt("Dock", 50.00005, 10.0);     // about 5.5 m north
            var other = Wpt("Other", 50.0, 10.0);
            var extant = new List<Waypoint> { a };

            // Of the three candidates, only "dock" at the exact same spot is expected as a
            // duplicate. That means the case of the name is ignored, the point about 5.5 m away is
            // rejected, and "Other" is rejected by its name.
            var exact = WaypointDuplicates.CreateDuplicatesDictionary(new List<Waypoint> { same, near, other }, extant, true, true, false);
            Assert.Equal(new[] { same }, WaypointDuplicates.CollateDuplicatesFromDictionary(exact));

            // With a range of 10 passed, both "dock" and the point about 5.5 m away are grouped
            // under a.
            var ranged = WaypointDuplicates.CreateDuplicatesDictionary(new List<Waypoint> { same, near, other }, extant, false, true, false, 10);
            Assert.Equal(new[] { same, near }, ranged[a]);

            other.Time = other.Time.AddDays(1);
            // "Other" now shares a's position but is one day later, and it is expected to be left
            // out while "dock" still matches.
            var byDate = WaypointDuplicates.CreateDuplicatesDictionary(new List<Waypoint> { other, same }, extant, true, false, true);
            Assert.Equal(new[] { same }, byDate[a]);
        }

        [Fact]
        public void RoutesAreDuplicatesByGuidOrNameAndPointsNotByNameAlone()
        {
            var route = new Route("NewRoute", Guid.NewGuid(), new[] { Wpt("A", 50, 10), Wpt("B", 50.1, 10.1) });
            Assert.True(route.IsDuplicate((Route)route.Clone()));
            // A route with the same name and points at the same positions is a duplicate even
            // though its point names differ.
            Assert.True(route.IsDuplicate(new Route("NewRoute", Guid.NewGuid(), new[] { Wpt("A2", 50, 10), Wpt("B2", 50.1, 10.1) })));
            // A route with the same name but no points does not match a route that has points, and
            // two same-named routes without points do not match each other.
            Assert.False(route.IsDuplicate(new Route("NewRoute", Guid.NewGuid(), null)));
            Assert.False(new Route("NewRoute", Guid.NewGuid(), null).IsDuplicate(new Route("NewRoute", Guid.NewGuid(), null)));
            var trail = TrailOf("T", 2);
            // A trail with the same name and time counts as a duplicate even though it has a
            // different GUID and no points.
            Assert.True(trail.IsDuplicate(new Trail("T", Guid.NewGuid(), null) { Time = trail.Time }));
            Assert.False(trail.IsDuplicate(route));
            // A waypoint at the same position as the route's first point but with another name is
            // not a duplicate, while a clone of that point is.
            Assert.False(((GPSAsset)Wpt("X", 50, 10)).IsDuplicate(route.Waypoints[0]));
            Assert.True(((GPSAsset)route.Waypoints[0].Clone()).IsDuplicate(route.Waypoints[0]));
        }

        [Fact]
        public void SqliteDatabaseReadsBackInsertedRows()
        {
            var db = new SQLiteDatabase(Path.Combine(TestFiles.NewDir(), "map.mbtiles"));
            db.ExecuteNonQuery("create table metadata (name text, value text);");
            db.ExecuteNonQuery("create table tiles (zoom_level integer, tile_column integer, tile_row integer);");
            // Insert reports success as true. Values are passed as strings, even for the integer
            // columns of tiles.
            Assert.True(db.Insert("metadata", new Dictionary<string, string> { { "name", "format" }, { "value", "png" } }));
            db.Insert("tiles", new Dictionary<string, string> { { "zoom_level", "3" }, { "tile_column", "4" }, { "tile_row", "5" } });
            db.Insert("tiles", new Dictionary<string, string> { { "zoom_level", "2" }, { "tile_column", "6" }, { "tile_row", "1" } });

            Assert.Equal("png", db.ExecuteScalar("select value from metadata;"));
            var table = db.GetDataTable("select max(zoom_level) as max_zoom, min(tile_column) as min_x, max(tile_row) as max_y from tiles;");
            // The aggregates are expected as 64-bit integers, which shows the inserted strings
            // were compared and returned as numbers.
            Assert.Equal(3L, (long)table.Rows[0]["max_zoom"]);
            Assert.Equal(4L, (long)table.Rows[0]["min_x"]);
            Assert.Equal(5L, (long)table.Rows[0]["max_y"]);
        }
    }
}
