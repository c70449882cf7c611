/*
 * Reads a delimited text file into GPS assets according to a CsvImportOptions instance.
 * TryLoadRows is a static preview that returns the raw field strings of the first rows.
 * ImportAssetsFromFile uses FileType to build either waypoints or trails from the typed rows a
 * CsvFileIterator yields, passing numRows on to that iterator. Both builders drop rows whose
 * latitude and longitude fall outside the whole-world extent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LumenWorks.Framework.IO.Csv;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.TextFileImporters
{
    public class CsvFileImporter
    {
        private readonly CsvImportOptions _csvOptions;

        public CsvFileImporter(CsvImportOptions csvOptions)
        {
            _csvOptions = csvOptions;
        }

        public static List<List<string>> TryLoadRows(string fullFilename, CsvImportOptions options, out int numFields,
            int numRows = 50)
        {
            var rowData = new List<List<string>>();

            var i = 0;
            numFields = 0;
            using (var reader = new StreamReader(fullFilename))
            {
                // The false argument tells CsvReader there is no header line, so a header comes
                // back as an ordinary row.
                using (var csv = new CsvReader(reader, false, options.Separator))
                {
                    // Malformed lines are skipped rather than ending the preview.
                    csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;
                    while (csv.ReadNextRecord())
                    {
                        // A row whose fields cannot be read is left out, but numFields and the row
                        // counter still advance for it.
                        try
                        {
                            var row = new List<string>();
                            for (var j = 0; j < csv.FieldCount; j++)
                            {
                                row.Add(csv[j]);
                            }

                            rowData.Add(row);
                        }
                        catch (Exception)
                        {
                        }

                        // numFields ends as the field count of the last record read, not of the
                        // widest one.
                        numFields = csv.FieldCount;
                        // The check runs after the row is added, so up to numRows + 1 rows come
                        // back: with numRows 2, rows are added while i is 0, 1 and 2, and the loop
                        // stops after the third.
                        if (i++ >= numRows) break;
                    }
                }
            }

            return rowData;
        }

        public List<GPSAsset> ImportAssetsFromFile(string fullFilename, int numRows = int.MaxValue)
        {
            var gpsAssets = new List<GPSAsset>();
            // Only Trails and Waypoints are handled; any other FileType returns an empty list.
            switch (_csvOptions.FileType)
            {
                case CsvImportOptions.eFileType.Trails:
                {
                    gpsAssets.AddRange(ImportTrailsFromCsvFile(fullFilename, numRows));
                    break;
                }
                case CsvImportOptions.eFileType.Waypoints:
                {
                    gpsAssets.AddRange(ImportWaypointsFromCsvFile(fullFilename, numRows));
                    break;
                }
            }

            return gpsAssets;
        }


        private List<Waypoint> ImportWaypointsFromCsvFile(string fullFilename, int numRows = int.MaxValue)
        {
            var waypoints = new List<Waypoint>();

            // At most numRows rows are read, as for trails (the options preview parses 50).
            var csvIterator = new CsvFileIterator(_csvOptions, fullFilename, numRows);
            foreach (var row in csvIterator)
            {
                // Rows outside the whole-world extent are dropped without error.
                if (Core.Geo.Geometry.GeographicExtent.WholeWorld.Contains(row.Latitude, row.Longitude))
                {
                    // Each waypoint gets a fresh Guid, so importing the same file twice produces
                    // distinct waypoints.
                    var w = new Waypoint(row.Name, Guid.NewGuid())
                    {
                        Time = row.Time,
                        Latitude = row.Latitude,
                        Longitude = row.Longitude,
                        DepthCm = row.Depth,
                        Description = row.Description
                    };
                    waypoints.Add(w);
                }
            }

            return waypoints;
        }

        private List<Trail> ImportTrailsFromCsvFile(string fullFilename, int numRows = int.MaxValue)
        {
            var csvIterator = new CsvFileIterator(_csvOptions, fullFilename, numRows);
            var allTrails = new List<Tuple<string, List<TrailPoint>>>();
            Tuple<string, List<TrailPoint>> curTuple = null;
            foreach (var row in csvIterator)
            {
                if (Core.Geo.Geometry.GeographicExtent.WholeWorld.Contains(row.Latitude, row.Longitude))
                {
                    // A new trail starts at the first kept row and, when HasName is set, whenever
                    // the name differs from that of the previous kept row. Names A, A, B, A
                    // therefore give three trails, A, B and A. Without names, every point joins
                    // one trail named after the file.
                    if (curTuple == null || (_csvOptions.HasName && curTuple.Item1 != row.Name))
                    {
                        if (curTuple?.Item2 != null && curTuple.Item2.Any()) allTrails.Add(curTuple);
                        curTuple = new Tuple<string, List<TrailPoint>>(
                            _csvOptions.HasName ? row.Name : Path.GetFileNameWithoutExtension(fullFilename),
                            new List<TrailPoint>());
                    }

                    curTuple.Item2.Add(new TrailPoint(row.Time, row.Latitude, row.Longitude, row.Depth));
                }
            }

            // The last trail is only added here, after the loop.
            if (curTuple?.Item2 != null && curTuple.Item2.Any()) allTrails.Add(curTuple);

            // Each trail holds its points as a single segment list, and its Time is the time of
            // its first point.
            return allTrails.Select(trail => new Trail(trail.Item1, Guid.NewGuid(), new List<List<TrailPoint>> { trail.Item2 })
                {
                    Visible = true,
                    Time = trail.Item2.Any() ? trail.Item2[0].Time : DateTimeOffset.Now
                })
                .ToList();
        }
    }
}
