/*
 * Reads a Lowrance USR file with header version 4 to 6 into a LowranceUsrFile by walking one
 * BinaryReader through the header, then the waypoints, routes and trails, in that fixed order.
 * Import sets _fileVersion and _usr4FileVersion before any record is read, and every record reader
 * branches on them. Routes must be read after waypoints because their points are resolved against
 * the already-read waypoint list, either by GUID or by legacy UID. Trail records are decoded point
 * by point and then split into segments using per-point start, end and valid flags. A read past
 * the end of the stream or an oversized string throws out of Import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace LorroZo.FileHandling.Lowrance
{
    public class LowranceUsr4Importer
    {
        private string _usrFilename;
        /// <summary>
        /// Header version read first by Import; it is also copied into each source-information
        /// object so the asset records which file version it came from.
        /// </summary>
        private short _fileVersion;
        /// <summary>
        /// Record layout version used by every reader: 10 or more means waypoints and routes carry
        /// 16-byte GUIDs and xid version fields, and routes carry a time.
        /// </summary>
        private int _usr4FileVersion;

        public LowranceUsr4Importer(string originalFilename)
        {
            _usrFilename = originalFilename;
        }

        /// <summary>
        /// Reads an Int32 byte count followed by that many bytes, decoded with the given encoding;
        /// for example a count of 10 with UTF-16 yields 5 characters. A zero or negative count
        /// returns an empty string after consuming only the 4-byte prefix. A count larger than
        /// maxLength or than the bytes left in the stream throws before any string bytes are read.
        /// </summary>
        private static string ReadUnicodeString(BinaryReader br, int maxLength, Encoding unicode)
        {
            var stringLength = br.ReadInt32();
            if (stringLength <= 0) return string.Empty;
            if (stringLength > br.BaseStream.Length - br.BaseStream.Position || stringLength > maxLength) throw new Exception($@"String length of {stringLength} found in usr4 file, maximum datasize is {maxLength}, remaining file length is {br.BaseStream.Length - br.BaseStream.Position}");
            var bytes = br.ReadBytes(stringLength);
            return unicode.GetString(bytes);
        }

        /// <summary>
        /// Always consumes 9 bytes (day Int32, milliseconds Int32, one ignored byte) before
        /// converting, so the stream stays aligned even when conversion fails and the current time
        /// is returned instead.
        /// </summary>
        private static DateTimeOffset ReadTime(BinaryReader br)
        {
            int julianDay = br.ReadInt32();
            int julianMilliSeconds = br.ReadInt32();
            br.ReadByte();

            try
            {
                return LowranceUtils.JulianDayMillisecondsToDateTimeOffset(julianDay, julianMilliSeconds);
            }
            catch (Exception)
            {
                return DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Field order here must match the file byte for byte, since nothing is length-prefixed
        /// except the two strings.
        /// </summary>
        private Waypoint ReadWaypoint(BinaryReader br)
        {
            Guid uid = Guid.NewGuid();
            // Before version 10 no GUID is stored, so each import gives the waypoint a fresh one;
            // routes in such files match points by legacy UID instead.
            if (_usr4FileVersion >= 10) uid = new Guid(br.ReadBytes(16));
            var xidUid = br.ReadUInt32();
            var gpsCUid = br.ReadInt64();
            var nodeIndex = br.ReadInt16();
            var waypointName = ReadUnicodeString(br, 200, Encoding.Unicode);
            var xidVersion = 0u;
            if (_usr4FileVersion >= 10) xidVersion = br.ReadUInt32();
            // Coordinates are stored as Int32 Mercator metres, longitude before latitude.
            var lon = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(br.ReadInt32());
            var lat = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(br.ReadInt32());
            var status = br.ReadInt32();
            var symbol = br.ReadInt16();
            var colour = br.ReadInt16();
            // Unlike the name, which is capped at 200 bytes, the description is limited only by
            // the bytes left in the stream.
            var description = ReadUnicodeString(br, int.MaxValue, Encoding.Unicode);
            // Stored in nautical miles and converted to metres.
            var proximityAlarm = (float)LowranceUtils.nautical_miles_to_metres(br.ReadSingle());
            var touchTime = ReadTime(br);
            // Stored in feet and converted to centimetres.
            var depthCm = LowranceUtils.feet_to_cm(br.ReadSingle());
            var unknown = br.ReadInt32();
            var gpsX = br.ReadInt32();
            var gpsY = br.ReadInt32();
            var routePointOnly = ((status & 1) == 1);
            var visible = ((status & 2) == 2);

            // DisplayStatus tests bit value 2 first, then bit value 1: status 3 gives
            // ShownOnShapefile, 1 gives HiddenOnShapefile, 0 gives Deleted. IsRoutePointOnly is
            // taken from bit value 4.
            return new Waypoint(waypointName, uid, new LowranceWaypointSourceInformation(_fileVersion, new LowranceLegacyUid(xidUid, gpsCUid), xidVersion, unknown, gpsX, gpsY, nodeIndex))
            {
                IsRoutePointOnly = ((status & 4) == 4),
                Latitude = lat,
                Longitude = lon,
                Symbol = (eLowranceWaypointSymbol)symbol,
                DepthCm = depthCm,
                Time = touchTime,
                Description = description,
                Colour = colour,
                ProximityAlarm = proximityAlarm,
                DisplayStatus = visible ? Waypoint.WaypointDisplayStatus.ShownOnShapefile : routePointOnly ? Waypoint.WaypointDisplayStatus.HiddenOnShapefile : Waypoint.WaypointDisplayStatus.Deleted,
            };
        }

        /// <summary>
        /// Reads an Int32 count and then that many waypoint records; a count of zero or less yields
        /// an empty list.
        /// </summary>
        private List<Waypoint> ReadWaypoints(BinaryReader br)
        {
            var waypoints = new List<Waypoint>();
            var waypointCount = br.ReadInt32();
            for (var x = 0; x < waypointCount; x++)
            {
                waypoints.Add(ReadWaypoint(br));
            }
            return waypoints;
        }

        /// <summary>
        /// Route point references are resolved against the waypoints already read; a reference with
        /// no match is dropped, so the route can end up with fewer points than pointCount. Each
        /// lookup is a linear search over the waypoint list.
        /// </summary>
        private Route ReadRoute(BinaryReader br, List<Waypoint> waypoints)
        {
            Guid uid = Guid.NewGuid();
            if (_usr4FileVersion >= 10) uid = new Guid(br.ReadBytes(16));
            // Reads the legacy route UID from the stream, so it must come right after the optional
            // GUID.
            var lowranceRouteUid = new LowranceLegacyUid(br);

            var colour = br.ReadInt16();
            var routeName = ReadUnicodeString(br, 200, Encoding.Unicode);
            var xidVersion = 0u;
            if (_usr4FileVersion >= 10) xidVersion = br.ReadUInt32();
            var pointCount = br.ReadInt32();
            var pointList = new List<Waypoint>();

            for (var x = 0; x < pointCount; x++)
            {
                if (_usr4FileVersion >= 10)
                {
                    // Version 10 and later: each point is a 16-byte GUID matched against
                    // Waypoint.UID.
                    var pointUid = new Guid(br.ReadBytes(16));
                    var lp = waypoints.FirstOrDefault(wp => wp.UID == pointUid);
                    if (lp != null) pointList.Add(lp);
                    continue;
                }

                // Older files: each point is a legacy UID matched on both XidUid and GpsCUid; the
                // casts rely on every waypoint having been built by ReadWaypoint.
                var pointLowranceUid = new LowranceLegacyUid(br);
                var rp = waypoints.FirstOrDefault(wp => ((LowranceWaypointSourceInformation) wp.AssetSourceInformation).XidUid == pointLowranceUid.UID && ((LowranceWaypointSourceInformation) wp.AssetSourceInformation).GpsCUid == pointLowranceUid.CUID);
                if (rp != null) pointList.Add(rp);
            }

            // A visibility byte of exactly 1 means visible; any other value means hidden.
            var visible = br.ReadByte() == 1;
            // Files before version 10 store no route time, so such routes keep the import time;
            // the same value is kept if reading the time throws.
            var time = DateTimeOffset.Now;
            if (_usr4FileVersion >= 10)
            {
                try
                {
                    time = ReadTime(br);
                } catch(Exception)
                {
                    // Ignore exception
                }
            }
            return new Route(routeName, uid, pointList, new LowranceRouteSourceInformation(_fileVersion, lowranceRouteUid, xidVersion, colour))
            {
                Visible = visible,
                Time = time
            };
        }

        /// <summary>
        /// Reads an Int32 route count, then that many route records, each resolved against the same
        /// waypoint list.
        /// </summary>
        private List<Route> ReadRoutes(BinaryReader br, List<Waypoint> waypoints)
        {
            var routeCount = br.ReadInt32();
            var routes = new List<Route>();
            for (var x = 0; x < routeCount; x++)
            {
                routes.Add(ReadRoute(br, waypoints));
            }
            return routes;
        }

        /// <summary>
        /// Parses one trail record: legacy UID, trail version, name, xid version, colour, a free
        /// string stored as the description, time, visibility and one more byte, then an optional
        /// index table and the points.
        /// </summary>
        private Trail ReadTrail(BinaryReader br)
        {
            var lowranceTrailUid = new LowranceLegacyUid(br);
            var trailVersion = br.ReadInt16();
            var trailName = ReadUnicodeString(br, 200, Encoding.Unicode);
            var xidVersion = br.ReadInt32();
            var colour = br.ReadInt32();
            var unknown1 = ReadUnicodeString(br, int.MaxValue, Encoding.Unicode);
            var time = ReadTime(br);
            var visible = br.ReadByte() == 1;
            var unknown2 = br.ReadByte();

            var indices = new List<int>();
            // Only trail versions below 6 carry an index table: Int32 entries for version 5,
            // single bytes for older versions. The entries are kept only in the source
            // information.
            if (trailVersion < 6)
            {
                var numIndexStructs = br.ReadInt32();
                for (var x = 0; x < numIndexStructs; x++)
                {
                    indices.Add(trailVersion == 5 ? br.ReadInt32() : br.ReadByte());
                }
            }

            var trailPointCount = br.ReadInt32();
            var trailPoints = new List<TrailPoint>();
            for (var x = 0; x < trailPointCount; x++)
            {
                // The three leading bytes of each point are stored raw; the source information
                // built from them supplies the start, end and valid flags used below.
                var reserved78 = br.ReadByte();
                var reserved79 = br.ReadByte();
                var reserved80 = br.ReadByte();
                var seconds = br.ReadInt32();
                // Point time is an Int32 count of seconds since 1970-01-01 UTC, for example 3600
                // gives 01:00 UTC on that day.
                var timestamp = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero).AddSeconds(seconds);
                var radLon = br.ReadDouble();
                // Positions are stored as radians in doubles and converted to degrees.
                var lon = MathUtils.to_degrees(radLon);
                var radLat = br.ReadDouble();
                var lat = MathUtils.to_degrees(radLat);
                var readingCount = br.ReadInt32();
                var depthCm = 0;
                var readings = new List<Tuple<byte, float>>();
                for (var y = 0; y < readingCount; y++)
                {
                    var valType = br.ReadByte();
                    var val = br.ReadSingle();
                    readings.Add(new Tuple<byte, float>(valType,val));
                    // Depth is taken only when the first reading has type 1, converted from feet;
                    // for example readings (1, 10.0) then (2, 5.0) give feet_to_cm(10.0). If type
                    // 1 appears only later, or there are no readings, depth stays 0.
                    if (valType == 1 && y == 0)
                    {
                        depthCm = LowranceUtils.feet_to_cm(val);
                    }
                }
                trailPoints.Add(new TrailPoint(timestamp, lat, lon, depthCm, new LowranceTrailPointSourceInformation(reserved78, reserved79, reserved80, readings, seconds)));
            }

            var trailNodes = new List<TrailPoint>();
            var trails = new List<List<TrailPoint>>();

            // Splits the points into segments: a start point closes any open segment before it is
            // considered, only valid points are added, and an end point closes the segment after
            // it. Empty segments are never emitted.
            foreach (var tp in trailPoints)
            {
                var lowranceTrailInfo = tp.AssetSourceInformation as LowranceTrailPointSourceInformation;
                if (lowranceTrailInfo == null) continue;

                if (lowranceTrailInfo.StartPoint)
                {
                    if (trailNodes != null && trailNodes.Any())
                    {
                        trails.Add(trailNodes);
                        trailNodes = new List<TrailPoint>();
                    }
                }

                if (lowranceTrailInfo.Valid)
                {
                    trailNodes.Add(tp);
                }

                if (lowranceTrailInfo.EndPoint)
                {
                    if (trailNodes != null && trailNodes.Any())
                    {
                        trails.Add(trailNodes);
                        trailNodes = new List<TrailPoint>();
                    }
                }
            }

            // A leftover segment is kept only with two or more points, whereas a segment closed by
            // a flag is kept with just one; a single trailing point is therefore dropped.
            if (trailNodes.Count() > 1) trails.Add(trailNodes);

            // The trail gets a fresh GUID on every import, and the full point list, including
            // points not placed in any segment, is kept in the source information.
            return new Trail(trailName, Guid.NewGuid(), trails, new LowranceTrailSourceInformation(_fileVersion, lowranceTrailUid, trailVersion, xidVersion, unknown2, indices, trailPoints)){ Colour = colour, Description = unknown1, Time = time, Visible = visible};
        }

        /// <summary>
        /// Reads an Int32 trail count, then that many trail records.
        /// </summary>
        private List<Trail> ReadTrails(BinaryReader br)
        {
            var trails = new List<Trail>();
            var trailCount = br.ReadInt32();
            for (var x = 0; x < trailCount; x++)
            {
                trails.Add(ReadTrail(br));
            }
            return trails;
        }

        /// <summary>
        /// Opens the file read-only, parses the header, then the waypoints, routes and trails. The
        /// using block disposes the reader and stream on return or on any exception.
        /// </summary>
        public LowranceUsrFile Import()
        {
            using (var br = new BinaryReader(new FileStream(_usrFilename, FileMode.Open, FileAccess.Read)))
            {
                // File type and version
                _fileVersion = br.ReadInt16();
                // Header versions outside 4 to 6 throw NotImplementedException before anything
                // else is read.
                if (_fileVersion < 4 || _fileVersion > 6) throw new NotImplementedException();
                var unknown = br.ReadInt16();
                var usr4FileVersion = br.ReadInt32();
                // Header version 4 forces a layout version of 9 whatever is stored, so no GUID
                // fields are expected. For example, version 6 with a stored value of 11 keeps 11.
                _usr4FileVersion = _fileVersion < 5 ? 9 : usr4FileVersion;

                // Strings
                var unit = ReadUnicodeString(br, 100, Encoding.UTF8);
                // These header strings are decoded as UTF-8, capped at 100 bytes each; only unit
                // is passed on to the result.
                var comp = ReadUnicodeString(br, 100, Encoding.UTF8);
                var sentTime = ReadTime(br);
                var unknown4 = br.ReadUInt32();
                var modelLetter = ReadUnicodeString(br, 100, Encoding.UTF8);

                var waypoints = ReadWaypoints(br);
                var routes = ReadRoutes(br, waypoints);
                var trails = ReadTrails(br);

                return new LowranceUsrFile(waypoints, routes, trails, unknown4, _usrFilename, _fileVersion, unit);
            }
        }
    }
}
