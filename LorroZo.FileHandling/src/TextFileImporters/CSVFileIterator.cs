/*
 * Streams rows from a delimited text file as CsvRowData, reading latitude, longitude and the
 * optional depth, time, name and description columns chosen in CsvImportOptions. Rows are
 * collected into fixed buffers of up to 10000 records; each full batch, and then the final partial
 * one, is projected from the configured EPSG system to WGS84 before its rows are yielded. Each
 * enumeration reopens the file, so iterating twice reads it twice. Rows whose coordinates or depth
 * fail to parse are skipped without counting towards the row limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using LorroZo.Core.Geo.Projections;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.TextFileImporters
{
    /// <summary>
    ///     Class to iterate over a CSV file and yield successive rows represented as CsvRowData objects
    /// </summary>
    internal class CsvFileIterator : IEnumerable<CsvRowData>
    {
        private readonly CsvImportOptions _csvOptions;
        private readonly CsvDepthConverter _depthConverter;
        private readonly string _fullFilename;
        /// <summary>
        /// The most rows to yield, counting only rows that parsed; it defaults to no practical
        /// limit.
        /// </summary>
        private readonly int _numRows;

        internal CsvFileIterator(CsvImportOptions options, string fullFilename, int numRows = Int32.MaxValue)
        {
            _csvOptions = options;

            // DepthsPositive false flips the sign, so a file value of 5 metres becomes -500 cm.
            _depthConverter = new CsvDepthConverter(options.DepthsPositive ? 1 : -1,
                options.DepthUnits);
            _fullFilename = fullFilename;
            _numRows = numRows;
        }

        

        public IEnumerator<CsvRowData> GetEnumerator()
        {
            using (var reader = new StreamReader(_fullFilename))
            {
                // No header row is assumed and the reader's buffer is set to 64000 characters; a
                // header whose latitude text does not parse is dropped by the catch below like any
                // other bad row.
                using (var csv = new CsvReader(reader, false,_csvOptions.Separator, 64000))
                {
                    // Structurally malformed lines are skipped by the reader instead of throwing.
                    csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;

                    const int BUFFER_SIZE = 10000;
                    
                    var xy = new double[BUFFER_SIZE*2];
                    // An optional column is buffered only when it is enabled and its index lies
                    // within the record's field count; otherwise its array stays null and the
                    // yielded rows fall back to defaults.
                    var depths = _csvOptions.HasDepth && _csvOptions.DepthIndex < csv.FieldCount ?  new float[BUFFER_SIZE] : null;
                    var names = _csvOptions.HasName && _csvOptions.NameIndex < csv.FieldCount ? new string[BUFFER_SIZE] : null;
                    var descriptions = _csvOptions.HasDescription && _csvOptions.DescriptionIndex < csv.FieldCount ? new string[BUFFER_SIZE] : null;
                    var times = _csvOptions.HasTime && _csvOptions.TimeIndex < csv.FieldCount ? new DateTimeOffset[BUFFER_SIZE] : null;
                    var converter = new ProjectWGS84(_csvOptions.EpsgCode);
                    int recordCount = 0;
                    int totalCount = 0;
                    
                    // totalCount caps rows that parsed, not lines read, so with a limit of 100 a
                    // file with bad lines still yields up to 100 rows.
                    while(csv.ReadNextRecord() && totalCount < _numRows)
                    {
                        try
                        {
                            var latitude = Double.Parse(csv[_csvOptions.LatitudeIndex], CultureInfo.InvariantCulture);
                            var longitude = double.Parse(csv[_csvOptions.LongitudeIndex], CultureInfo.InvariantCulture);
                            if (depths != null)
                            {
                                // Depths are stored in centimetres; an unparsable depth throws and
                                // discards the whole row.
                                depths[recordCount] = _depthConverter.ConvertDepthToCm(Single.Parse(csv[_csvOptions.DepthIndex], CultureInfo.InvariantCulture));
                            }

                            if (times != null)
                            {
                                // A bad time does not drop the row; it gets the current time,
                                // as rows do without a time column. The time text is parsed with
                                // the current culture; a zoned time is read as the instant it
                                // names, and one without a zone is treated as UTC.
                                try
                                {
                                    var time = (DateTimeOffset)DateTime.Parse(csv[_csvOptions.TimeIndex], null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                                    times[recordCount] = time;
                                }
                                catch (Exception)
                                {
                                    times[recordCount] = DateTimeOffset.Now;
                                }
                            }

                            if(names != null)
                            {
                                names[recordCount] = csv[_csvOptions.NameIndex];
                            }

                            if(descriptions != null)
                            {
                                descriptions[recordCount] = csv[_csvOptions.DescriptionIndex];
                            }


                            // Coordinates are interleaved as x then y, longitude before latitude,
                            // because that is the layout handed to ProjectToWGS84.
                            xy[recordCount * 2] = longitude;
                            xy[recordCount * 2 + 1] = latitude;
                            
                            recordCount++;
                            totalCount++;
                            
                        }
                        catch (Exception)
                        {
                            
                            continue;
                        }

                        // Only a full buffer triggers projection, so 25000 good rows give two
                        // batches of 10000 here and 5000 in the final pass.
                        if (recordCount == BUFFER_SIZE)
                        {
                            // we have filled the buffer
                            converter.ProjectToWGS84(xy, BUFFER_SIZE); // project in batches
                            for (int i = 0; i < BUFFER_SIZE; i++)
                            {
                                yield return new CsvRowData()
                                {
                                    Longitude = xy[i*2],
                                    Latitude = xy[i*2 + 1],
                                    Depth = depths?[i] ?? 0,
                                    Name = names?[i] ?? String.Empty,
                                    Description = descriptions?[i] ?? String.Empty,
                                    Time = times?[i] ?? DateTimeOffset.Now
                                };
                                
                            }
                            
                            // Resetting the count reuses the same arrays for the next batch.
                            recordCount = 0;
                        }
                        
                        
                    }

                    // Projects and yields whatever is left after the loop ends, which may be zero
                    // rows.
                    converter.ProjectToWGS84(xy, recordCount);
                    for (int i = 0; i < recordCount; i++)
                    {
                        yield return new CsvRowData()
                        {
                            Longitude = xy[i*2],
                            Latitude = xy[i*2 + 1],
                            Depth = depths?[i] ?? 0,
                            Name = names?[i] ?? String.Empty,
                            Description = descriptions?[i] ?? String.Empty,
                            Time = times?[i] ?? DateTimeOffset.Now
                        };

                    }
                    
                    
                   
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
