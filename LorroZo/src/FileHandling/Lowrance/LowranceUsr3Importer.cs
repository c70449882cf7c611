/*
 * Reads a Lowrance USR file into waypoints, routes, trails and short position-and-symbol point
 * records. Import reads a two-short header and then four sections in a fixed order from one
 * BinaryReader: standalone waypoints, routes, position-and-symbol points and trails, each opened
 * by an Int16 count. Routes share the standalone waypoint list, reusing equal entries and
 * appending their own unmatched points to it, so that list must be read first. If anything in that
 * pass throws, Import rewinds to just after the header and parses everything again, reading one
 * extra four-byte float at the end of every waypoint record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.Lowrance
{
    internal class LowranceUsr3Importer
    {
        #region Private

        private LowranceUsr3Importer()
        {
        }

        /// <summary>
        /// Strings are an Int32 byte count followed by that many bytes, decoded as UTF-8 unless
        /// another encoding is passed. A count of zero or less reads only the four-byte prefix and
        /// yields an empty string.
        /// </summary>
        private static string getString(BinaryReader reader, int maxLength, Encoding en)
        {
            if (en == null)
                en = Encoding.UTF8;

            var count = reader.ReadInt32();
            if (count <= 0) return string.Empty;

            // A count larger than the bytes left or than maxLength throws before anything is read.
            // In the first pass of Import this exception triggers the rewind and second pass.
            if (count > (reader.BaseStream.Length - reader.BaseStream.Position) || count > maxLength)
                throw new Exception($"Cannot read {count} bytes when max is {maxLength} and {(reader.BaseStream.Length - reader.BaseStream.Position)} bytes remain (likely Lowrance USR ver 3).");
            return en.GetString(reader.ReadBytes(count));
        }

        /// <summary>
        /// A waypoint record is three Int32 values (Mercator latitude, Mercator longitude, depth in
        /// feet), two strings, an Int32 time, an Int32 symbol and an Int16 colour. For example, a
        /// record named "A" with an empty description takes 31 bytes, 35 for version 3 or later,
        /// and 39 when the extra float is also read.
        /// </summary>
        private static Waypoint readWaypoint(BinaryReader reader, int usrversion, bool doubleWidthLongitude)
        {
            var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(
                reader.ReadInt32());
            var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(
                reader.ReadInt32());
            var depthCm = UnitsConversion.feet_to_cm(reader.ReadInt32());
            var name = getString(reader, 200, null);
            var description = getString(reader, 300, null);
            var time = LowranceUtils.time_from_seconds_since_2000(reader.ReadInt32());
            var symbolId = reader.ReadInt32();
            var colour = reader.ReadInt16();
            // For version 3 or later the float depth in feet replaces the integer depth in
            // DepthCm, and the integer depth is read but not used. Older versions keep the integer
            // depth.
            var proximityAlarmCentimetres = usrversion >= 3
                ? UnitsConversion.feet_to_cm(reader.ReadSingle())
                : depthCm;

            // The extra float is read only to keep the stream aligned with the next record, and
            // its value is discarded.
            if (doubleWidthLongitude)
                reader.ReadSingle();

            return new Waypoint(name, Guid.NewGuid(), null)
            {
                Latitude = latitude,
                Longitude = longitude,
                Symbol = LowranceWaypointSymbolConverter.SymbolForSymbolIDv3(symbolId),
                Colour = colour,
                DepthCm = proximityAlarmCentimetres,
                Time = time,
                Description = description,
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowIconAndName
            };
        }

        /// <summary>
        /// Each route is a name, an Int16 point count and a visibility byte (only 1 means visible),
        /// followed by that many full waypoint records.
        /// </summary>
        private static List<Route> readRoutes(BinaryReader reader, int usrversion, bool readDoubleWitdh, List<Waypoint> waypoints)
        {
            var routeCount = reader.ReadInt16();
            var routes = new List<Route>();
            for (var i = 0; i < routeCount; i++)
            {
                var currentWaypoints = new List<Waypoint>();
                var nameRoute = getString(reader, 200, null);
                var numWaypointsRoute = reader.ReadInt16();
                var visible = reader.ReadByte() == 1;
                for (var j = 0; j < numWaypointsRoute; j++)
                {
                    var waypoint = readWaypoint(reader, usrversion, readDoubleWitdh);
                    currentWaypoints.Add(waypoint);
                }
                var routeWaypoints = new List<Waypoint>();
                foreach (var wp in currentWaypoints)
                {
                    // A point counts as known when Waypoint.Equals matches it against the shared
                    // list, and the first match is the one reused. Points appended by earlier
                    // routes are part of that list, so later routes can reuse them too.
                    var containedWaypoint = waypoints.FirstOrDefault(p => p.Equals(wp));
                    if (containedWaypoint != null)
                    {
                        routeWaypoints.Add(containedWaypoint);
                        continue;
                    }
                    // An unmatched point is flagged route-only and appended to the caller's list,
                    // so it appears among the imported waypoints as well as in the route.
                    wp.IsRoutePointOnly = true;
                    waypoints.Add(wp);
                    routeWaypoints.Add(wp);
                }
                routes.Add(new Route(nameRoute, Guid.NewGuid(), routeWaypoints, null)
                {
                    Visible = visible
                });
            }
            return routes;
        }

        /// <summary>
        /// Each record is preceded by an Int16 that is read and ignored, so waypoints keep file
        /// order. A negative count makes the List constructor throw, which sends Import to its
        /// second pass.
        /// </summary>
        private static List<Waypoint> readStandalonePoints(BinaryReader reader, int usrversion, bool readDoubleWidth)
        {
            var wpCount = reader.ReadInt16();
            var waypoints = new List<Waypoint>(wpCount);
            for (var i = 0; i < wpCount; i++)
            {
                reader.ReadInt16();
                waypoints.Add(readWaypoint(reader, usrversion, readDoubleWidth));
            }
            return waypoints;
        }

        /// <summary>
        /// Each record is exactly 12 bytes: latitude, longitude and symbol, all Int32. The
        /// resulting waypoint has no name and a fixed time of midnight UTC on 1 January 2000.
        /// </summary>
        private static Waypoint readHomePoint(BinaryReader reader)
        {
            var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(
                reader.ReadInt32());
            var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(
                reader.ReadInt32());
            var symbolId = reader.ReadInt32();
            return new Waypoint(string.Empty, Guid.NewGuid(), null)
            {
                Latitude = latitude,
                Longitude = longitude,
                Symbol = LowranceWaypointSymbolConverter.SymbolForSymbolIDv3(symbolId),
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowIcon,
                Time = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero)
            };
        }

        private static List<Waypoint> readHomePoints(BinaryReader reader, int usrversion)
        {
            var wpCount = reader.ReadInt16();
            var waypoints = new List<Waypoint>(wpCount);
            for (var i = 0; i < wpCount; i++)
            {
                waypoints.Add(readHomePoint(reader));
            }
            return waypoints;
        }

        /// <summary>
        /// The trail header is a name, a visibility byte, an Int16 total point count and two
        /// ignored bytes. The points follow in blocks, each block opened by its own Int16 count.
        /// </summary>
        private static Trail readTrail(BinaryReader reader, int usrversion)
        {
            var name = getString(reader, 200, null);
            var visible = reader.ReadByte();
            var numPointsTrail = reader.ReadInt16();
            reader.ReadInt16();
            var numPointsImported = 0;
            var trailSegments = new List<List<TrailPoint>>();
            var segment = new List<TrailPoint>();
            // The loop ends once the block sizes add up to at least the header's total. For
            // example, a total of 6 with blocks of 4 and 2 reads two blocks, and a last block may
            // run past the total.
            while (numPointsImported < numPointsTrail)
            {
                var numPoints = reader.ReadInt16();
                for (var j = 0; j < numPoints; j++)
                {
                    var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
                    var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
                    var onColour = reader.ReadByte() != 0;
                    // Each point is 9 bytes: two Int32 coordinates and a flag byte. A point is
                    // kept only if its flag is nonzero and its coordinates are in range; any other
                    // point closes the current segment. For example, six points with the fourth
                    // flagged zero give segments of 3 and 2, and consecutive gaps never add empty
                    // segments. Kept points get the moment of import as their time and zero depth.
                    if (onColour && Point.CoordinatesWithinRange(latitude, longitude))
                    {
                        segment.Add(new TrailPoint(DateTimeOffset.Now, latitude, longitude, 0, null));
                    }
                    else if (segment.Count > 0)
                    {
                        trailSegments.Add(segment);
                        segment = new List<TrailPoint>();
                    }
                    numPointsImported++;
                }
            }
            if (segment.Count > 0)
                trailSegments.Add(segment);
            return new Trail(name, Guid.NewGuid(), trailSegments, null)
            {
                Visible = visible == 1
            };
        }

        private static List<Trail> readTrails(BinaryReader reader, int usrversion, DateTimeOffset timestamp)
        {
            var trailCount = reader.ReadInt16();
            var trails = new List<Trail>(trailCount);
            for (var i = 0; i < trailCount; i++)
            {
                trails.Add(readTrail(reader, usrversion));
            }
            return trails;
        }

        #endregion Private

        public static LowranceUsrFile Import(string fullFilename)
        {
            using (var reader = new BinaryReader(new FileStream(fullFilename, FileMode.Open, FileAccess.Read)))
            {
                var usrversion = reader.ReadInt16();
                // The second header short is skipped unread.
                reader.ReadInt16();
                // The position here is 4, which is where the second pass restarts.
                var streamPosition = reader.BaseStream.Position;
                try
                {
                    var waypoints = readStandalonePoints(reader, usrversion, false);
                    var routes = readRoutes(reader, usrversion, false, waypoints);
                    waypoints.AddRange(readHomePoints(reader, usrversion));
                    var trails = readTrails(reader, usrversion, DateTimeOffset.Now);
                    return new LowranceUsrFile(waypoints, routes, trails, 0, fullFilename, usrversion, "LorroZo");
                }
                catch (Exception)
                {
                    // The lists from the failed first pass are dropped, because the second pass
                    // builds fresh ones from the rewound stream. An exception in this pass
                    // propagates to the caller.
                    reader.BaseStream.Seek(streamPosition, SeekOrigin.Begin);
                    var waypoints = readStandalonePoints(reader, usrversion, true);
                    var routes = readRoutes(reader, usrversion, true, waypoints);
                    waypoints.AddRange(readHomePoints(reader, usrversion));
                    var trails = readTrails(reader, usrversion, DateTimeOffset.Now);
                    // The second pass always records version 3, whatever version the header gave.
                    return new LowranceUsrFile(waypoints, routes, trails, 0, fullFilename, 3, "LorroZo");
                }
            }
        }
    }
}
