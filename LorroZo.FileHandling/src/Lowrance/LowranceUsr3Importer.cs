/*
 * Reads a binary Lowrance user data file into waypoints, routes and trails. Import reads a
 * two-field Int16 header, then reads the sections in a fixed order: waypoints, routes, icons,
 * tracks. Routes share the waypoint list: a route point that matches an existing waypoint by name
 * and coordinates reuses that instance, and any other route point is appended to the list and
 * flagged as route-only. Icons are appended to the same list after the routes. If the first pass
 * throws anywhere, Import rewinds to just after the header and reads everything again, this time
 * assuming each waypoint record ends with an extra four-byte float.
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
    /// <summary>
    /// Exposes only static members, and its constructor is private, so it is never instantiated.
    /// </summary>
    internal class LowranceUsr3Importer
    {
        // Reasonable maximum values to prevent memory exhaustion
        private const int MaxStringLength = 256;  // General max string length
        private const int MaxNameLength = 200;    // Max length for names
        private const int MaxCommentLength = 300; // Max length for comments

        private LowranceUsr3Importer()
        {
        }

        /// <summary>
        /// Reads an Int32 byte count followed by that many bytes and decodes them, using UTF-8
        /// unless another encoding is given. The limits count bytes, not characters, so a 200-byte
        /// UTF-8 name can decode to fewer characters.
        /// </summary>
        private static string ReadString(BinaryReader reader, int maxLength, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            int length = reader.ReadInt32();

            // Guard against empty or negative lengths
            if (length <= 0)
            {
                // A zero or negative prefix consumes only the four length bytes, so the next field
                // starts right after it.
                return string.Empty;
            }

            // Check against stream length and our reasonable maximum
            if (length > (reader.BaseStream.Length - reader.BaseStream.Position) || length > maxLength)
            {
                // This throw inside Import's first pass triggers the rewind and the second layout,
                // so a misaligned read usually surfaces here.
                throw new Exception($"String length {length} exceeds either max length {maxLength}" +
                                    $"or file size {reader.BaseStream.Length - reader.BaseStream.Position}");
            }

            byte[] data = reader.ReadBytes(length);
            return encoding.GetString(data);
        }

        /// <summary>
        /// Record layout: Int32 latitude and longitude in Lowrance mercator meters, Int32 depth in
        /// feet, name, comment, Int32 seconds since 2000, Int32 symbol id and Int16 colour, then
        /// the version-dependent tail.
        /// </summary>
        private static Waypoint ReadWaypoint(BinaryReader reader, int version, bool forceExtraBytes)
        {
            double lat = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
            double lon = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
            double depth = UnitsConversion.feet_to_cm(reader.ReadInt32());

            string name = ReadString(reader, MaxNameLength);
            string comment = ReadString(reader, MaxCommentLength);

            DateTimeOffset time = LowranceUtils.time_from_seconds_since_2000(reader.ReadInt32());

            int symbolId = reader.ReadInt32();
            short colour = reader.ReadInt16();
            // Only version 3 and later store this float depth; it replaces the integer depth read
            // earlier, which older versions keep.
            int depthCm = version >= 3 ? UnitsConversion.feet_to_cm(reader.ReadSingle()) : (int)depth;

            // The extra float is read and discarded only to keep the stream aligned for files
            // whose records carry four more bytes.
            if (forceExtraBytes)
            {
                reader.ReadSingle();
            }

            // Each call creates a new Guid, so the same point read twice gets two identities;
            // ReadRoutes therefore matches points by name and position instead.
            return new Waypoint(name, Guid.NewGuid(), null)
            {
                Latitude = lat,
                Longitude = lon,
                Symbol = LowranceWaypointSymbolConverter.SymbolForSymbolIDv3(symbolId),
                Colour = colour,
                DepthCm = depthCm,
                Time = time,
                Description = comment,
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowSymbolWithText
            };
        }

        /// <summary>
        /// Reads an Int16 route count; each route holds a name, an Int16 point count, a visibility
        /// byte and full waypoint records.
        /// </summary>
        private static List<Route> ReadRoutes(BinaryReader reader, int majorVersion, bool forceExtraBytes, List<Waypoint> globalWaypoints)
        {
            short count = reader.ReadInt16();
            var routes = new List<Route>();
            for (int i = 0; i < count; i++)
            {
                var routeWaypoints = new List<Waypoint>();
                string name = ReadString(reader, MaxNameLength);
                short wptCount = reader.ReadInt16();
                // Only the byte value 1 means visible; any other value gives a hidden route.
                bool visible = reader.ReadByte() == 1;                
                for (int j = 0; j < wptCount; j++)
                {                    
                    Waypoint wpt = ReadWaypoint(reader, majorVersion, forceExtraBytes);
                    routeWaypoints.Add(wpt);
                }
                List<Waypoint> routeGlobalWpts = new List<Waypoint>();
                foreach (Waypoint wpt in routeWaypoints)
                {
                    // The first waypoint with an equal name and latitude and longitude each within
                    // 1e-7 degrees is reused. For example, a route point "A" at latitude
                    // 10.00000005 matches a listed "A" at 10.0.
                    Waypoint existingWpt = globalWaypoints.FirstOrDefault(p =>
                        p.Name == wpt.Name &&
                        MathUtils.within_epsilon(p.Latitude, wpt.Latitude, 0.0000001) &&
                        MathUtils.within_epsilon(p.Longitude, wpt.Longitude, 0.0000001));
                    if (existingWpt != null)
                    {
                        routeGlobalWpts.Add(existingWpt);
                    }
                    else
                    {
                        // Adding to the caller's list means later points in the same route, and
                        // later routes, can match this point and share the instance.
                        wpt.IsRoutePointOnly = true;
                        globalWaypoints.Add(wpt);
                        routeGlobalWpts.Add(wpt);
                    }
                }

                // The route holds the shared waypoint instances, not the records just read.
                Route r = new Route(name, Guid.NewGuid(), routeGlobalWpts)
                {
                    Visible = visible
                };
                routes.Add(r);
            }

            return routes;
        }

        /// <summary>
        /// Each record is preceded by an Int16 index that is read and discarded, so the list keeps
        /// file order.
        /// </summary>
        private static List<Waypoint> ReadWaypoints(BinaryReader reader, int majorVersion, bool forceExtraBytes)
        {
            short count = reader.ReadInt16();
            // A negative count makes the List constructor throw ArgumentOutOfRangeException, which
            // in the first pass leads to the retry.
            List<Waypoint> waypoints = new List<Waypoint>(count);
            for (int i = 0; i < count; i++)
            {
                short index = reader.ReadInt16();
                waypoints.Add(ReadWaypoint(reader, majorVersion, forceExtraBytes));
            }
            return waypoints;
        }

        /// <summary>
        /// An icon record is 12 bytes: latitude, longitude and symbol id. It becomes an unnamed
        /// waypoint with a fixed time of 2000-01-01 UTC, shown with full text.
        /// </summary>
        private static Waypoint ReadIcon(BinaryReader reader)
        {
            double lat = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
            double lon = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
            int icon = reader.ReadInt32();

            return new Waypoint(string.Empty, Guid.NewGuid(), null)
            {
                Latitude = lat,
                Longitude = lon,
                Symbol = LowranceWaypointSymbolConverter.SymbolForSymbolIDv3(icon),
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowFullText,
                Time = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero)
            };
        }

        private static List<Waypoint> ReadIcons(BinaryReader reader, int majorVersion)
        {
            // Reads an Int16 count followed by that many icon records.
            short count = reader.ReadInt16();
            List<Waypoint> icons = new List<Waypoint>(count);
            for (int i = 0; i < count; i++)
            {
                icons.Add(ReadIcon(reader));
            }
            return icons;
        }

        /// <summary>
        /// Layout: name, visibility byte, total point count, an Int16 that is skipped, then blocks
        /// that each start with their own Int16 point count. Points whose flag byte is zero or
        /// whose coordinates are out of range are dropped and end the current segment. For example,
        /// flags 1,1,0,1 give segments [p1,p2] and [p4].
        /// </summary>
        private static Trail ReadTrail(BinaryReader reader, int majorVersion)
        {
            string name = ReadString(reader, MaxNameLength);
            byte isVisible = reader.ReadByte();
            short rawPointsCount = reader.ReadInt16();
            reader.ReadInt16();

            int count = 0;
            var segments = new List<List<TrailPoint>>();
            var currentSegment = new List<TrailPoint>();
            // The total is checked only between blocks, so every point of a block is read even
            // when the block passes the total.
            while (count < rawPointsCount)
            {
                short rawDataCount = reader.ReadInt16();

                for (int i = 0; i < rawDataCount; i++)
                {
                    double lat = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
                    double lon = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
                    byte inVisible = reader.ReadByte();
                    if (inVisible != 0 && Point.CoordinatesWithinRange(lat, lon))
                    {
                        // The file supplies no time, so each point is stamped with the current
                        // time and 0 as its last argument.
                        currentSegment.Add(new TrailPoint(DateTimeOffset.Now, lat, lon, 0));
                    }
                    else
                    {
                        if (currentSegment.Count > 0)
                        {
                            segments.Add(currentSegment);
                            currentSegment = new List<TrailPoint>();
                        }
                    }
                    count++;
                }
            }
            // The last open segment has no gap after it, so it is added here.
            if (currentSegment.Count > 0)
            {
                segments.Add(currentSegment);
            }
            return new Trail(name, Guid.NewGuid(), segments)
            {
                Visible = isVisible == 1
            };
        }

        private static List<Trail> ReadTracks(BinaryReader reader, int majorVersion, DateTimeOffset fileTime)
        {
            // Reads an Int16 count followed by that many trail records.
            short count = reader.ReadInt16();
            var tracks = new List<Trail>(count);
            for (int i = 0; i < count; i++)
            {
                tracks.Add(ReadTrail(reader, majorVersion));
            }

            return tracks;
        }

        public static LowranceUsrFile Import(string originalFilename)
        {
            using (var reader = new BinaryReader(new FileStream(originalFilename, FileMode.Open, FileAccess.Read)))
            {
                short version = reader.ReadInt16();
                short unknown = reader.ReadInt16();
                // Position just after the four header bytes, the start point for the retry.
                long initialPosition = reader.BaseStream.Position;
                try
                {
                    var waypoints = ReadWaypoints(reader, version, false);
                    var routes = ReadRoutes(reader, version, false, waypoints);
                    waypoints.AddRange(ReadIcons(reader, version));
                    var tracks = ReadTracks(reader, version, DateTimeOffset.Now);

                    return new LowranceUsrFile(waypoints, routes, tracks, 0, originalFilename, version,
                        "LorroZo Data File Export");
                }
                catch (Exception)
                {
                    // The second pass differs only in reading the extra float per waypoint. An
                    // exception here is not caught and reaches the caller, and the result reports
                    // version 3 instead of the header version.
                    reader.BaseStream.Seek(initialPosition, SeekOrigin.Begin);

                    var waypoints = ReadWaypoints(reader, version, true);
                    var routes = ReadRoutes(reader, version, true, waypoints);
                    waypoints.AddRange(ReadIcons(reader, version));
                    var tracks = ReadTracks(reader, version, DateTimeOffset.Now);

                    return new LowranceUsrFile(waypoints, routes, tracks, 0, originalFilename, 3,
                        "LorroZo Data File Export");
                }
            }
        }
    }
}
