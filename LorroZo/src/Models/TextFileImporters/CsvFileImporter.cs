/*
 * Reads trails or waypoints from a delimited text file according to import options.
 * CsvFileIterator streams the file, parses each row's position and optional depth, time, name and
 * description, and reprojects positions in batches of 10000 from the configured coordinate system
 * to WGS 84. It yields the results as CsvRowData. CsvFileImporter drops rows outside the
 * whole-world extent and turns the rest into waypoints or into trails split on name changes.
 * TryLoadRows separately returns the first rows as raw strings, with no parsing.
 */
using LumenWorks.Framework.IO.Csv;
using LorroZo.Core;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.SonarDB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections;
using System.Diagnostics;

namespace LorroZo.Models.TextFileImporters
{
    public class CsvFileImporter
    {
        private readonly CsvImportOptions _csvOptions;
        private readonly CsvDepthConverter _depthConverter;

        public CsvFileImporter(CsvImportOptions csvOptions)
        {
            _csvOptions = csvOptions;
            _depthConverter = new CsvDepthConverter(csvOptions.DepthsPositive ? 1 : -1, csvOptions.DepthUnits);
        }

        /// <summary>
        /// Reads with no header row, skipping lines the reader cannot parse. The break test runs
        /// after a row is added and counts from 0, so up to numRows + 1 rows come back: with the
        /// default 50, the 51st row triggers the break. numFields is the field count of the last
        /// record read.
        /// </summary>
        public static List<List<string>> TryLoadRows(string fullFilename, CsvImportOptions options, out int numFields, int numRows = 50)
        {
            List<List<string>> dataRows = new List<List<string>>();

            int iRows = 0;
            numFields = 0;

            using (var reader = new StreamReader(fullFilename))
            using (var csv = new CsvReader(reader, false, options.Separator))
            {
                csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;
                while (csv.ReadNextRecord())
                {
                    // A failure while reading fields drops only this row; it still counts toward
                    // the limit and still sets numFields.
                    try
                    {
                        List<string> row = new List<string>();
                        for (int i = 0; i < csv.FieldCount; i++)
                        {
                            row.Add(csv[i]);
                        }

                        dataRows.Add(row);
                    }
                    catch (Exception)
                    {
                    }

                    numFields = csv.FieldCount;
                    if (iRows++ >= numRows)
                        break;
                }
            }
            return dataRows;
        }

        public List<GPSAsset> ImportAssetsFromFile(string fullFilename, int numRows = int.MaxValue)
        {
            List<GPSAsset> retval = new List<GPSAsset>();
            // Routes, like any other type, give an empty list.
            switch (_csvOptions.FileType)
            {
                case CsvImportOptions.eFileType.Trails:
                    retval.AddRange(ImportTrails(fullFilename, numRows));
                    break;
                case CsvImportOptions.eFileType.Waypoints:
                    retval.AddRange(ImportWaypoints(fullFilename, numRows));
                    break;
                case CsvImportOptions.eFileType.Routes:
                    break;
                default:
                    break;
            }
            return retval;
        }

        private List<Waypoint> ImportWaypoints(string fullFilename, int numRows)
        {
            List<Waypoint> box = new List<Waypoint>();
            CsvFileIterator dataRows = new CsvFileIterator(_csvOptions, fullFilename, numRows);
            foreach (CsvRowData r in dataRows)
            {
                // Each kept row becomes its own waypoint with a new id, its depth already in
                // centimetres.
                if (GeographicExtent.WholeWorld.Contains(r.Latitude, r.Longitude))
                {
                    box.Add(new Waypoint(r.Name, Guid.NewGuid(), null)
                    {
                        Time = r.Time,
                        Latitude = r.Latitude,
                        Longitude = r.Longitude,
                        DepthCm = r.Depth,
                        Description = r.Description

                    });
                }
            }
            return box;
        }

        private List<Trail> ImportTrails(string fullFilename, int numRows)
        {
            CsvFileIterator dataRows = new CsvFileIterator(_csvOptions, fullFilename, numRows);
            List<Tuple<string, List<TrailPoint>>> trailBox = new List<Tuple<string, List<TrailPoint>>>(); 
            Tuple<string, List<TrailPoint>> currentTrailBox = null;
            foreach (CsvRowData r in dataRows)
            {
                if (GeographicExtent.WholeWorld.Contains(r.Latitude, r.Longitude))
                {
                    // Consecutive rows with the same name share a trail, so names A, A, B, A give
                    // three trails of 2, 1 and 1 points. Without names, every row joins one trail
                    // named after the file without its extension.
                    if (currentTrailBox == null || (_csvOptions.HasName 
                        && currentTrailBox.Item1 != r.Name))
                    {
                        // A new group always gets a point right away, so this test only skips the
                        // null before the first group.
                        if (currentTrailBox?.Item2?.Any() == true)
                            trailBox.Add(currentTrailBox);
                        currentTrailBox = new Tuple<string, List<TrailPoint>>(
                            _csvOptions.HasName ? r.Name : Path.GetFileNameWithoutExtension(fullFilename), new List<TrailPoint>());
                    }
                    currentTrailBox.Item2.Add(new TrailPoint(r.Time, r.Latitude, r.Longitude,
                        r.Depth, null));
                }
            }
            // The last group is never closed by a name change, so it is added here.
            if (currentTrailBox?.Item2?.Any() == true)
                trailBox.Add(currentTrailBox);

            return trailBox.Select(t => new Trail(t.Item1, Guid.NewGuid(), null, TrailPointRepo.FromCollection(t.Item2))).ToList();
        }
    }

    /// <summary>
    /// Enumerable over a file's parsed rows. Each enumeration opens the file again and reads it
    /// lazily, so the file stays open until the enumeration ends or its enumerator is disposed.
    /// </summary>
    class CsvFileIterator : IEnumerable<CsvRowData>
    {
        private readonly CsvImportOptions _csvOptions;
        private readonly CsvDepthConverter _depthConverter;
        private readonly string _fullFilename;
        private readonly int _numRows;

        internal CsvFileIterator(CsvImportOptions CsvOptions, string FullFilename, int numRows = Int32.MaxValue)
        {
            _csvOptions = CsvOptions;
            // Builds its own converter from the options: depths are multiplied into centimetres
            // and negated when DepthsPositive is false.
            _depthConverter = new CsvDepthConverter(CsvOptions.DepthsPositive ? 1 : -1, CsvOptions.DepthUnits);
            _fullFilename = FullFilename;
            _numRows = numRows;
        }

        public IEnumerator<CsvRowData> GetEnumerator()
        {
            using (var reader = new StreamReader(_fullFilename))
            {
                using (var csv = new CsvReader(reader, false, _csvOptions.Separator, 64000))
                {
                    csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;

                    // Batch buffers of 10000 rows, reused across batches; xy holds longitude then
                    // latitude for each row, the x, y order passed to the reprojection.
                    double[] xy = new double[10000 * 2];
                    // An optional column gets a buffer only when its flag is set and its index is
                    // below the reader's field count. Without one, rows get depth 0, empty strings
                    // or the current time.
                    var depths = _csvOptions.HasDepth && _csvOptions.DepthIndex < csv.FieldCount ? new float[10000] : null;
                    var names = _csvOptions.HasName && _csvOptions.NameIndex < csv.FieldCount ? new string[10000] : null;
                    var descriptions = _csvOptions.HasDescription && _csvOptions.DescriptionIndex < csv.FieldCount ? new string[10000] : null;
                    DateTimeOffset[] times = _csvOptions.HasTime && _csvOptions.TimeIndex < csv.FieldCount ? new DateTimeOffset[10000] : null;

                    var projection = _csvOptions.Projection;
                    int gIndex = 0;

                    while (csv.ReadNextRecord() && gIndex < _numRows)
                    {
                        try
                        {
                            // Numbers parse with the invariant culture, so decimals need a point
                            // whatever the system locale.
                            double Latitude = double.Parse(csv[_csvOptions.LatitudeIndex], CultureInfo.InvariantCulture);
                            double Longitude = double.Parse(csv[_csvOptions.LongitudeIndex], CultureInfo.InvariantCulture);
                            if (depths != null)
                                depths[gIndex] = _depthConverter.ConvertDepthToCm(
                                    float.Parse(csv[_csvOptions.DepthIndex], CultureInfo.InvariantCulture));
                            if (times != null)
                            {
                                // A bad time gets the current time, as rows without times do; times
                                // without an offset are taken as UTC.
                                try
                                {
                                    DateTimeOffset t = DateTimeOffset.Parse(csv[_csvOptions.TimeIndex], null, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                                    times[gIndex] = t;
                                }
                                catch (Exception)
                                {
                                    times[gIndex] = DateTimeOffset.Now;
                                }
                            }
                            if (names != null)
                                names[gIndex] = csv[_csvOptions.NameIndex];
                            if (descriptions != null)
                                descriptions[gIndex] = csv[_csvOptions.DescriptionIndex];
                            xy[gIndex * 2 + 0] = Longitude;
                            xy[gIndex * 2 + 1] = Latitude;

                            // gIndex advances only after the row parses. A row that throws is
                            // written to debug output, and any partial values it left in this slot
                            // are overwritten by the next good row.
                            gIndex++;

                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine(e.Message);
                        }
                        
                        // A full batch is reprojected in place and yielded, then gIndex returns to
                        // 0 so the buffers are refilled. Example: 25000 good rows give two full
                        // batches here and 5000 rows after the loop.
                        if (gIndex == 10000)
                        {
                            DotSpatial.Projections.Reproject.ReprojectPoints(xy, null, projection,
                                DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984, 0, 10000);
                            for (int i = 0; i < 10000; i++)
                            {
                                yield return new CsvRowData()
                                {
                                    Longitude = xy[i * 2],
                                    Latitude = xy[i * 2 + 1],
                                    Depth = depths?[i] ?? 0,
                                    Name = names?[i] ?? string.Empty,
                                    Description = descriptions?[i] ?? string.Empty,
                                    Time = times?[i] ?? DateTimeOffset.Now
                                };
                            }
                            gIndex = 0;
                        }
                    }
                    // Flushes the rows of the last, partial batch.
                    DotSpatial.Projections.Reproject.ReprojectPoints(xy, null, projection, DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984, 0, gIndex);
                    for (int i = 0; i < gIndex; i++)
                    {
                        yield return new CsvRowData()
                        {
                            Longitude = xy[i * 2],
                            Latitude = xy[i * 2 + 1],
                            Depth = depths?[i] ?? 0,
                            Name = names?[i] ?? string.Empty,
                            Description = descriptions?[i] ?? string.Empty,
                            Time = times?[i] ?? DateTimeOffset.Now
                        };
                    }
                    xy = null;
                    depths = null;
                    names = null;
                    descriptions = null;
                    times = null;
                    projection = null;
                }
            }
        }

        /// <summary>
        /// Non-generic enumeration forwards to the typed enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
