/*
 * Writes GPS assets to one CSV file, creating or overwriting it. WriteAssets optionally writes a
 * header, then writes all waypoints, then all trails, then all routes, whatever their order in the
 * input list. Every row uses the same fixed column order: DataType, Latitude, Longitude, Depth,
 * Time, Name, Description. Each optional column is present only when its Has flag is set, so
 * header and rows line up. Coordinates and depths use the invariant culture, and depths pass
 * through a CsvDepthConverter built once from the options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.TextFileImporters
{
    public class CsvFileWriter
    {
        private readonly CsvExport_options _options;
        private readonly string _fullFilename;
        /// <summary>
        /// Built in the constructor from DepthsPositive and DepthUnits, so changing those options
        /// afterwards does not affect this writer's depths, while the other flags are read at write
        /// time.
        /// </summary>
        private readonly CsvDepthConverter _depthConverter;

        public CsvFileWriter(CsvExport_options options, string fullFilename)
        {
            _options = options;
            _fullFilename = fullFilename;
            // DepthsPositive true gives a sign of 1; false gives -1.
            _depthConverter = new CsvDepthConverter(_options.DepthsPositive ? 1 : -1, _options.DepthUnits);
        }

        public bool WriteAssets(List<GPSAsset> assets)
        {
            using (var writer = new StreamWriter(_fullFilename))
            {
                if (_options.HasHeader)
                {
                    if (_options.HasDataType)
                    {
                        writer.Write("DataType,");
                    }
                    // The header lists a depth column only when HasDepth is set, as the rows do.
                    writer.Write("Latitude,Longitude");
                    if (_options.HasDepth)
                        writer.Write(",Depth(" + _options.DepthUnits.ToString() + ")");
                    if (_options.HasTime)
                        writer.Write(",Time(" + (_options.TimeDisplaySetting == Core.Geo.Display.eTimeDisplaySetting.UTC ? "UTC" : "Local")+ ")");
                    if (_options.HasName)
                        writer.Write(",Name");
                    if (_options.HasDescription)
                        writer.Write(",Description");
                    writer.WriteLine();
                }

                WriteWaypoints(assets.Where(p => p is Waypoint).Cast<Waypoint>(), writer);
                WriteTrails(assets.Where(p => p is Trail).Cast<Trail>(), writer);
                WriteRoutes(assets.Where(p => p is Route).Cast<Route>(), writer);
            }

            // Returns true whenever it finishes; an I/O failure surfaces as an exception.
            return true;
        }


        private void WriteRoutes(IEnumerable<Route> routes, StreamWriter writer)
        {
            foreach (var route in routes)
            {
                if (_options.HasDataType)
                {
                    writer.Write("Route,");
                }
                // A route has no position of its own, so its row leaves latitude and longitude
                // empty: with only HasDataType and HasName set, it reads Route,,,"name".
                writer.Write(",");
                if (_options.HasDepth)
                    writer.Write(",");
                if (_options.HasTime)
                    writer.Write(",");
                if (_options.HasName)
                    writer.Write(",\"" + route.Name + "\"");
                if (_options.HasDescription)
                    writer.Write(",");
                writer.WriteLine();

                // The route's points follow its own row, each marked RoutePoint instead of
                // Waypoint.
                foreach (var waypoint in route.Waypoints)
                {
                    WriteWaypoint(waypoint, writer, "RoutePoint");
                }
            }
        }

        private void WriteWaypoints(IEnumerable<Waypoint> waypoints, StreamWriter writer)
        {
            foreach (var waypoint in waypoints)
            {
                WriteWaypoint(waypoint, writer);
            }
        }

        private void WriteWaypoint(Waypoint waypoint, StreamWriter writer, string dataType = "Waypoint")
        {
            if (_options.HasDataType)
            {
                writer.Write(dataType + ",");
            }
            writer.Write(waypoint.Latitude.ToString(CultureInfo.InvariantCulture) + ","
                                            + waypoint.Longitude.ToString(CultureInfo.InvariantCulture));
            if (_options.HasDepth)
            {
                // The depth is cast to float before conversion and written with two decimals, so
                // 3.456 becomes 3.46.
                var depth = _depthConverter.depthCmToDepthInUnits((float)waypoint.DepthCm);
                writer.Write("," + depth.ToString("0.00", CultureInfo.InvariantCulture));
            }
            if (_options.HasTime)
            {
                var time = waypoint.Time;
                // Times are written in UTC unless Local is chosen, and the "s" format has no
                // offset, so only the header tells which: 12:30:00Z written as Local in a UTC+2
                // zone appears as ...T14:30:00.
                var adjTime = _options.TimeDisplaySetting == Core.Geo.Display.eTimeDisplaySetting.Local ? TimeZoneInfo.ConvertTimeFromUtc(time.UtcDateTime, TimeZoneInfo.Local) : time.UtcDateTime;
                writer.Write($",{adjTime:s}");
            }

            if (_options.HasName)
                writer.Write(",\"" + waypoint.Name + "\"");
            if (_options.HasDescription)
                writer.Write(",\"" + waypoint.Description + "\"");
            writer.WriteLine();
        }

        private void WriteTrails(IEnumerable<Trail> trails, StreamWriter writer)
        {
            // Each trail point becomes its own TrailPoint row, and the trail's name and
            // description are repeated on every one.
            foreach (var trail in trails)
            {
                foreach (var trackPoint in trail.TrailPoints)
                {
                    if (_options.HasDataType)
                    {
                        writer.Write("TrailPoint,");
                    }
                    writer.Write(trackPoint.Latitude.ToString(CultureInfo.InvariantCulture) + ","
                                                    + trackPoint.Longitude.ToString(CultureInfo.InvariantCulture));
                    if (_options.HasDepth)
                    {
                        var depth = _depthConverter.depthCmToDepthInUnits((float)trackPoint.Depth);
                        writer.Write("," + depth.ToString("0.00", CultureInfo.InvariantCulture));
                    }
                    if (_options.HasTime)
                    {
                        var time = trackPoint.Time;
                        var adjTime = _options.TimeDisplaySetting == Core.Geo.Display.eTimeDisplaySetting.Local ? TimeZoneInfo.ConvertTimeFromUtc(time.UtcDateTime, TimeZoneInfo.Local) : time.UtcDateTime;
                        writer.Write($",{adjTime:s}");
                    }

                    if (_options.HasName)
                        writer.Write(",\"" + trail.Name + "\"");
                    if (_options.HasDescription)
                        writer.Write(",\"" + trail.Description + "\"");
                    writer.WriteLine();
                }
            }
        }
    }
}
