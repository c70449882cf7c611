/*
 * Reads a version 4 to 6 USR binary file front to back with one BinaryReader: a header, then a
 * counted block of waypoints, a counted block of routes and a counted block of trails, in that
 * fixed order. Import parses the header first and sets _majorVersion and _udbVersion, which every
 * record reader consults to decide which optional fields are present. Routes are resolved against
 * the waypoints already read, matched by GUID when _udbVersion is 10 or more and by legacy UID
 * otherwise. Trail points are read into one flat list and then split into segments by their start
 * and end flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorroZo.Core.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets.Trails;
using System.IO;

namespace LorroZo.FileHandling.Lowrance
{
    public class LowranceUsr4Importer
    {
        /// <summary>
        /// Byte limits for length-prefixed strings. Comments are bounded only by the bytes left in
        /// the stream.
        /// </summary>
        private const int MaxStringLength = 100;
        private const int MaxCommentLength = Int32.MaxValue;
        private const int MaxNameLength = 200;

        string _originalFilename;

        /// <summary>
        /// Both are set by Import before any record is read. _udbVersion 10 and above adds GUIDs, a
        /// manual depth status, a route reserved field and a route creation time.
        /// </summary>
        short _majorVersion;
        int _udbVersion;

        /// <summary>
        /// A string is a 32-bit byte count followed by that many bytes, so a 10-character UTF-16
        /// name has count 20. A count of zero or less returns an empty string, consuming only the
        /// prefix. A count larger than maxLength or than the bytes remaining throws, which ends the
        /// whole import.
        /// </summary>
        static string ReadString(BinaryReader reader, int maxLength, Encoding encoding)
        {
            int len = reader.ReadInt32();
            if (len <= 0)
                return string.Empty;
            if ((len > reader.BaseStream.Length - reader.BaseStream.Position) || (len > maxLength))
                throw new Exception(string.Format("String length {0} exceeds either max length {1}or file size {2}", len, maxLength , reader.BaseStream.Length - reader.BaseStream.Position));
            return encoding.GetString(reader.ReadBytes(len));
        }

        /// <summary>
        /// A timestamp is a Julian day number, milliseconds within that day and one trailing byte
        /// that is read and discarded to keep the stream aligned. All nine bytes are consumed
        /// before conversion, so when conversion throws, the current local time is returned and
        /// later records still line up.
        /// </summary>
        static DateTimeOffset ReadLowranceDateTime(BinaryReader reader)
        {
            int julian_day = reader.ReadInt32();
            int milliseconds = reader.ReadInt32();

            reader.ReadByte();

            try
            {
                return LowranceUtils.JulianDayMillisecondsToDateTimeOffset(julian_day, milliseconds);
            }
            catch (Exception)
            {
                return DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Fields must be read in exactly this order, even those only stored in source information,
        /// or every following record is misaligned. Before version 10 no GUID is stored, so a
        /// random one is generated and routes must find the waypoint by its legacy UID instead.
        /// </summary>
        Waypoint ReadWaypoint(BinaryReader reader)
        {
            var guid = Guid.NewGuid();
            if (_udbVersion >= 10)
                guid = new Guid(reader.ReadBytes(16));

            // The 32-bit low part and 64-bit high part form the legacy UID that pre-10 route
            // records use to refer to this waypoint.
            var creation_uid_low_part = reader.ReadUInt32();
            var creation_uid_high_part = reader.ReadInt64();
            var icon = reader.ReadInt16();
            var name = ReadString(reader, MaxNameLength, Encoding.Unicode);

            var manual_depth_status = 0u;
            if (_udbVersion >= 10)
                manual_depth_status = reader.ReadUInt32();

            // Position is stored as two 32-bit Mercator metre values, longitude first, and
            // converted to degrees.
            var longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
            var latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
            var flags = reader.ReadInt32();
            var symbol = reader.ReadInt16();
            var colour = reader.ReadInt16();
            var comment = ReadString(reader, MaxCommentLength, Encoding.Unicode);
            // Proximity is stored in nautical miles and depth in feet; they are converted to
            // metres and centimetres.
            var proximity = (float)LowranceUtils.nautical_miles_to_metres(reader.ReadSingle());

            var time = ReadLowranceDateTime(reader);
            var depth_cm = LowranceUtils.feet_to_cm(reader.ReadSingle());

            var surface_presentation_flags = reader.ReadInt32();
            var lower_presentation_cutoff_cm = reader.ReadInt32();
            var upper_presentation_cutoff_cm = reader.ReadInt32();

            // Bit 0 selects Bold display, bit 1 selects Hidden and bit 2 marks a route-only point.
            // When bits 0 and 1 are both set, the conditional below gives Hidden.
            var always_show_sounding = (flags & 0x01) == 0x01;
            var do_not_show_sounding = (flags & 0x02) == 0x02;

            return new Waypoint(name, guid,
                new LowranceWaypointSourceInformation(_majorVersion,
                    new LowranceLegacyUid(creation_uid_low_part, creation_uid_high_part),
                    manual_depth_status, surface_presentation_flags, lower_presentation_cutoff_cm, upper_presentation_cutoff_cm, icon))
            {
                IsRoutePointOnly = (flags & 0x04) == 0x04,
                Latitude = latitude,
                Longitude = longitude,
                Symbol = (WaypointSymbols.eLowranceWaypointSymbol)symbol,
                DepthCm = depth_cm,
                Time = time,
                Description = comment,
                Colour = colour,
                ProximityAlarm = proximity,
                DisplayStatus = do_not_show_sounding ? Waypoint.WaypointDisplayStatus.Hidden : always_show_sounding ? Waypoint.WaypointDisplayStatus.Bold : Waypoint.WaypointDisplayStatus.Normal
            };

        }

        /// <summary>
        /// A 32-bit count precedes the records, and a count of zero or less reads none.
        /// </summary>
        List<Waypoint> ImportWaypoints(BinaryReader reader)
        {
            var waypoints = new List<Waypoint>();

            int waypointCount = reader.ReadInt32();

            for (int i = 0; i < waypointCount; ++i)
                waypoints.Add(ReadWaypoint(reader));

            return waypoints;
        }

        /// <summary>
        /// Route records refer to waypoints rather than embedding them, so extantWaypoints must
        /// already hold the imported waypoints.
        /// </summary>
        Route ReadRoute(BinaryReader reader, List<Waypoint> extantWaypoints)
        {
            var guid = Guid.NewGuid();
            if (_udbVersion >= 10)
                guid = new Guid(reader.ReadBytes(16));

            // LowranceLegacyUid reads its bytes directly from the reader, so constructing it
            // advances the stream.
            var legacy_route_uid = new LowranceLegacyUid(reader);

            var route_colour = reader.ReadInt16();
            var name = ReadString(reader, MaxNameLength, Encoding.Unicode);

            var reserved = 0u;
            if (_udbVersion >= 10)
                reserved = reader.ReadUInt32();

            var waypointCount = reader.ReadInt32();

            var waypoints = new List<Waypoint>();

            // A reference with no matching waypoint is skipped, so a route can hold fewer points
            // than waypointCount. In the legacy branch, only waypoints whose source information is
            // LowranceAssetSourceInformation with an equal LegacyUid match, and the first match
            // wins.
            for (int i = 0; i < waypointCount; ++i)
            {
                if (_udbVersion >= 10)
                {
                    var guidWpt = new Guid(reader.ReadBytes(16));

                    var wpt = extantWaypoints.FirstOrDefault(p => p.GUID == guidWpt);
                    if (wpt != null)
                        waypoints.Add(wpt);
                }
                else
                {
                    var waypointLegacyUid = new LowranceLegacyUid(reader);

                    var wpt = extantWaypoints.FirstOrDefault(p =>
                    {
                        var lai = p.AssetSourceInformation as LowranceAssetSourceInformation;

                        if (lai == null)
                            return false;

                        return lai.LegacyUid?.Equals(waypointLegacyUid) == true;
                    });

                    if (wpt != null)
                        waypoints.Add(wpt);
                }
            }

            // Only a byte value of exactly 1 counts as visible.
            var visible = reader.ReadByte() == 1;

            // Older versions store no route creation time, so the import time is kept. Any
            // exception while reading it, such as running out of bytes, is swallowed and also
            // leaves the import time.
            var creationTime = DateTimeOffset.Now;
            if (_udbVersion >= 10)
            {
                try
                {
                    creationTime = ReadLowranceDateTime(reader);
                }
                catch (Exception) { }
            }

            return new Route(name, guid, waypoints,
                new LowranceRouteSourceInformation(_majorVersion, legacy_route_uid, reserved, route_colour))
            {
                Visible = visible,
                Time = creationTime
            };
        }

        List<Route> ReadRoutes(BinaryReader reader, List<Waypoint> extantWaypoints)
        {
            var routes = new List<Route>();

            int routeCount = reader.ReadInt32();

            for (int i = 0; i < routeCount; ++i)
                routes.Add(ReadRoute(reader, extantWaypoints));

            return routes;
        }

        /// <summary>
        /// Trail records carry no GUID at any version, so a new one is generated on every import.
        /// </summary>
        Trail ImportTrail(BinaryReader reader)
        {
            var legacyTrailUid = new LowranceLegacyUid(reader);

            var trailColour = reader.ReadInt16();
            var name = ReadString(reader, MaxNameLength, Encoding.Unicode);

            var probablyTimeIntervalWhenRecording = reader.ReadInt32();
            var reserved1 = reader.ReadInt32();

            var comment = ReadString(reader, MaxCommentLength, Encoding.Unicode);
            var creationTime = ReadLowranceDateTime(reader);

            var visible = reader.ReadByte() == 1;
            var visInQuickmenu = reader.ReadByte();

            var ageLimits = new List<int>();

            // Age limits are present only when trailColour is below 6, and each is a 32-bit
            // integer when trailColour is 5, otherwise one byte. Example: a count of 3 reads 4 +
            // 3×4 = 16 bytes for trailColour 5, but 4 + 3 = 7 bytes for trailColour 2.
            if (trailColour < 6)
            {
                int ageLimitCount = reader.ReadInt32();

                for (int ageLimitIndex = 0; ageLimitIndex < ageLimitCount; ageLimitIndex++)
                    ageLimits.Add(trailColour == 5 ? reader.ReadInt32() : reader.ReadByte());
            }

            var trailPointCount = reader.ReadInt32();

            var currentSegmentPoints = new List<TrailPoint>();
            // Each point is three flag bytes, a 32-bit Unix time, two doubles in radians (latitude
            // first) and a counted list of sensor id/value pairs of 1 + 4 bytes each.
            for (int trailPointIndex = 0; trailPointIndex < trailPointCount; trailPointIndex++)
            {
                var reserved2 = reader.ReadByte();
                var isStartPoint = reader.ReadByte();
                var isEndPoint = reader.ReadByte();
                // Times below 1 are raised to 1, so a stored 0 or negative value becomes one
                // second after the Unix epoch.
                var secondsSince1970 = Math.Max(1, reader.ReadInt32());

                var timestamp = new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0)).AddSeconds(secondsSince1970);

                var latinDegrees = MathUtils.to_degrees(reader.ReadDouble());
                var longinedegrees = MathUtils.to_degrees(reader.ReadDouble());
                var recordedSensorPointCount = reader.ReadInt32();

                int depthCm = 0;

                var sensorPoints = new List<Tuple<byte, float>>();

                for (int i = 0; i < recordedSensorPointCount; ++i)
                {
                    var sensorId = reader.ReadByte();
                    var sensorValue = reader.ReadSingle();

                    sensorPoints.Add(new Tuple<byte, float>(sensorId, sensorValue));

                    // Depth comes only from a first sensor entry with id 1, converted from feet.
                    // An id-1 entry in a later position is kept in sensorPoints but ignored for
                    // depth, leaving depth 0.
                    if (sensorId == 1 && i == 0)
                        depthCm = LowranceUtils.feet_to_cm(sensorValue);
                }

                currentSegmentPoints.Add(new TrailPoint(timestamp, longinedegrees, latinDegrees, depthCm,
                    new LowranceTrailPointSourceInformation(reserved2, isStartPoint, isEndPoint, sensorPoints, secondsSince1970)));
            }

            // A point flagged StartPoint closes any non-empty open segment before it is added, and
            // one flagged EndPoint closes it after. Only points reporting Valid are added, though
            // their flags still act. Example with all points valid and flags S,-,E,-,S,-: p2
            // closes [p0,p1,p2], and p4 closes [p3]. The loop then ends holding [p4,p5].
            var trailPoints = new List<List<TrailPoint>>();
            List<TrailPoint> currentTrailSegment = new List<TrailPoint>();

            foreach (var trailPoint in currentSegmentPoints)
            {
                var lowranceTrailPoint = trailPoint.AssetSourceInformation as LowranceTrailPointSourceInformation;

                if (lowranceTrailPoint == null)
                    continue;

                if (lowranceTrailPoint.StartPoint)
                {
                    if (currentTrailSegment != null && currentTrailSegment.Any())
                    {
                        trailPoints.Add(currentTrailSegment);
                        currentTrailSegment = new List<TrailPoint>();
                    }
                }

                if (lowranceTrailPoint.Valid)
                    currentTrailSegment.Add(trailPoint);

                if (lowranceTrailPoint.EndPoint)
                {
                    if (currentTrailSegment != null && currentTrailSegment.Any())
                    {
                        trailPoints.Add(currentTrailSegment);
                        currentTrailSegment = new List<TrailPoint>();
                    }
                }
            }

            // An unterminated final segment is kept only with two or more points, while a segment
            // closed by a flag is kept even with one.
            if (currentTrailSegment.Count() > 1)
                trailPoints.Add(currentTrailSegment);

            // The unsplit currentSegmentPoints list, including points left out of every segment,
            // is stored in the source information.
            return new Trail(name, Guid.NewGuid(), trailPoints,
                new LowranceTrailSourceInformation(_majorVersion, legacyTrailUid,
                    trailColour, probablyTimeIntervalWhenRecording, visInQuickmenu, ageLimits, currentSegmentPoints))
            {
                Colour = reserved1,
                Description = comment,
                Time = creationTime,
                Visible = visible
            };
        }

        /// <summary>
        /// A 32-bit trail count precedes the trail records.
        /// </summary>
        List<Trail> ImportTrails(BinaryReader reader)
        {
            var trails = new List<Trail>();

            int trailCount = reader.ReadInt32();

            for (int i = 0; i < trailCount; ++i)
                trails.Add(ImportTrail(reader));

            return trails;

        }

        public LowranceUsr4Importer(string originalFilename)
        {
            _originalFilename = originalFilename;
        }

        /// <summary>
        /// The header holds a 16-bit major and minor version and a 32-bit udb version. Then come
        /// three UTF-8 strings, with a creation time and unit mask between the second and third.
        /// Version 4 files ignore the stored udb version and are treated as 9, so no version-10
        /// fields are read. Minor version, comments, creation time and the extra string are read
        /// only to advance the stream.
        /// </summary>
        public LowranceUsrFile Import()
        {
            using (BinaryReader reader = new BinaryReader(new FileStream(_originalFilename, FileMode.Open, FileAccess.Read)))
            {
                _majorVersion = reader.ReadInt16();

                if ((_majorVersion < 4) || (_majorVersion > 6))
                    throw new NotImplementedException();

                var minorVersion = reader.ReadInt16();

                var udbVersion = reader.ReadInt32();

                if (_majorVersion < 5)
                    _udbVersion = 9;
                else
                    _udbVersion = udbVersion;

                var name = ReadString(reader, MaxStringLength, Encoding.UTF8);
                var comments = ReadString(reader, MaxStringLength, Encoding.UTF8);
                var creationTime = ReadLowranceDateTime(reader);

                var unitMask = reader.ReadUInt32();

                var extraString = ReadString(reader, MaxStringLength, Encoding.UTF8);

                var waypoints = ImportWaypoints(reader);

                // Routes are read after waypoints because each route is resolved against that
                // list.
                var routes = ReadRoutes(reader, waypoints);

                var trails = ImportTrails(reader);

                return new LowranceUsrFile(waypoints, routes, trails, unitMask, _originalFilename, _majorVersion, name);
            }
        }

    }
}
