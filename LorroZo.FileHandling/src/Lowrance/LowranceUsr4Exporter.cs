/*
 * Serialises cloned waypoints, routes and trails into a Lowrance usr binary file. The constructor
 * copies the input lists and gives any asset without Lowrance source information a default one
 * with a fresh legacy uid, so the writers can read Lowrance-specific fields from each asset.
 * WriteFile then writes a header, followed by the waypoint, route and trail sections in that
 * order, each starting with its item count. The usr major version passed in picks the udb version
 * (9 below 5, otherwise 10), which decides whether GUIDs, uid origins and route times are written
 * and how routes refer to their waypoints. Strings are written as a 4-byte byte count followed by
 * the encoded bytes.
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
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using GPSAssetSourceInformation = LorroZo.Models.GPSAssets.GPSAssetSourceInformation;

namespace LorroZo.FileHandling.Lowrance
{
    /// <summary>
    ///     Writes waypoints, routes and trails to a Lowrance usr file.
    /// </summary>
    public class LowranceUsr4Exporter
    {
        /// <summary>
        /// Set to int.MaxValue, so descriptions and comments passed through WriteString are in
        /// practice never shortened, unlike names.
        /// </summary>
        private const int MaxCommentLength = int.MaxValue;

        /// <summary>
        ///     if somehow we have >200 chars, that's a pretty large filename + directory.
        /// </summary>
        private const int MaxNameLength = 200;

        /// <summary>
        /// Clones of the caller's trails; the constructor may replace their source information
        /// before any writing happens.
        /// </summary>
        private readonly List<Trail> _trails;

        /// <summary>
        /// Exported waypoints; routes look up their points here by GUID, both in the constructor
        /// and when writing version 9 references.
        /// </summary>
        private readonly List<Waypoint> _waypoints;
        private readonly List<Route> _routes;

        /// <summary>
        /// Usr major version written first in the header; it selects the udb version through
        /// UdbVersion and the trail record version in WriteTrack.
        /// </summary>
        private readonly short _usrVersion;

        private readonly uint _unitNumber;
        /// <summary>
        /// Built from the unit number and the sequence generator; the constructor draws a new
        /// legacy uid from it for every asset that receives default source information.
        /// </summary>
        private readonly GPSAssetSourceInformation.LowranceLegacyUidFactory _uidFactory;

        private static void WriteLowranceDateTime(BinaryWriter writer, DateTimeOffset time)
        {
            // A Lowrance timestamp is the UTC Julian day, then the milliseconds within that day,
            // then a trailing byte that is always 1.
            writer.Write(LowranceUtils.JulianDayFromDateTimeOffset(time.ToUniversalTime()));
            writer.Write(LowranceUtils.JulianMillisecondsFromDateTimeOffset(time.ToUniversalTime()));
            writer.Write((byte)1);
        }

        /// <summary>
        ///     Write the 4 byte representation of the string length followed by the string itself
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="str"></param>
        /// <param name="maxLength"></param>
        /// <param name="encoding"></param>
        private static void WriteString(BinaryWriter writer, string str, int maxLength, Encoding encoding)
        {
            // Null and empty strings both become a bare zero length with no bytes after it.
            if (string.IsNullOrEmpty(str))
            {
                writer.Write(0);
                return;
            }

            // clamp the string to the maximum number of chars
            var clampedStr = str.Substring(0, Math.Min(maxLength, str.Length));

            // write the size of the string in bytes
            var strBytesLength = encoding.GetByteCount(clampedStr);

            var strBytes = new byte[strBytesLength];

            encoding.GetBytes(clampedStr, 0, clampedStr.Length, strBytes, 0);

            // The prefix is the byte count, not the char count: a four-char name in
            // Encoding.Unicode (UTF-16) gives a prefix of 8 followed by 8 bytes.
            writer.Write(strBytesLength);
            writer.Write(strBytes);
        }

        private void WriteWaypoint(BinaryWriter writer, Waypoint waypoint)
        {
            // Udb version 10 and later (usr 5 and up) starts each waypoint record with its 16-byte
            // GUID; version 9 starts with the legacy uid.
            if (UdbVersion(_usrVersion)>= 10)
            {
                writer.Write(waypoint.GUID.ToByteArray());
            }
            // The cast result is used without a null check; the constructor gives waypoint source
            // information to any waypoint whose source information is not a Lowrance type.
            var lowranceAssetSource =
                waypoint.AssetSourceInformation as GPSAssetSourceInformation.LowranceWaypointSourceInformation;
            lowranceAssetSource.LegacyUid.Write(writer);

            writer.Write(lowranceAssetSource.WaypointVersion);
            WriteString(writer, waypoint.Name, MaxNameLength, Encoding.Unicode);
            if (UdbVersion(_usrVersion) >= 10)
            {
                writer.Write(lowranceAssetSource.UidOrigin);
            }
            // Coordinates are written as Lowrance Mercator metres, longitude before latitude.
            writer.Write(
                LowranceUtils.longitude_degree_to_lowrance_mercator_meter(waypoint.Longitude));
            writer.Write(
                LowranceUtils.latitude_degree_to_lowrance_mercator_meter(waypoint.Latitude));

            // convert our enum to lowrance waypoint type
            var displayType = waypoint.IsRoutePointOnly
                ? 4 // route point only waypoint type.
                : waypoint.DisplayStatus == Waypoint.WaypointDisplayStatus.IconNameSymbolVisible
                    ? 0 // normal waypoint
                    : waypoint.DisplayStatus == Waypoint.WaypointDisplayStatus.IconOnlyVisible
                        ? 1
                        : 2;

            // displayType is an int, so this writes four bytes; a route-point-only waypoint takes
            // 4 whatever its display status, and any status other than the two named ones maps to
            // 2.
            writer.Write(displayType);
            // Symbol and colour are narrowed to two bytes each.
            writer.Write((short)waypoint.Symbol);
            writer.Write((short)waypoint.Colour);
            WriteString(writer, !string.IsNullOrEmpty(waypoint.Description) ? waypoint.Description : string.Empty,
                MaxCommentLength, Encoding.Unicode);

            // Proximity alarm is stored in nautical miles; the depth after the timestamp is stored
            // in feet.
            writer.Write((float)LowranceUtils.metres_to_nautical_miles(waypoint.ProximityAlarm));
            WriteLowranceDateTime(writer, waypoint.Time);
            // The (int) cast truncates the centimetre depth before conversion, so 152.9 cm is
            // converted as 152.
            writer.Write((float)LowranceUtils.cm_to_feet((int)waypoint.DepthCm));
            writer.Write(lowranceAssetSource.GRI); // unknown data
            writer.Write(lowranceAssetSource.TdAOrg);
            writer.Write(lowranceAssetSource.TdBOrg);
        }


        /// <summary>
        /// Each section is a 4-byte count followed by that many records, so the count and the loop
        /// must cover the same list.
        /// </summary>
        private void WriteWaypoints(BinaryWriter writer)
        {
            writer.Write(_waypoints.Count);
            foreach (var waypoint in _waypoints)
            {
                WriteWaypoint(writer, waypoint);
            }
        }

        private void WriteRoutes(BinaryWriter writer)
        {
            writer.Write(_routes.Count);
            foreach (var route in _routes)
            {
                WriteRoute(writer, route);
            }
        }

        private void WriteRoute(BinaryWriter writer, Route route)
        {
            // Same layout rule as waypoints: the GUID comes first and the uid origin follows the
            // name only for udb 10.
            if (UdbVersion(_usrVersion) >= 10)
            {
                writer.Write(route.GUID.ToByteArray()); // 16 byte guid
            }

            var lowranceRouteSource =
                route.AssetSourceInformation as GPSAssetSourceInformation.LowranceRouteSourceInformation;

            lowranceRouteSource.LegacyUid.Write(writer);

            writer.Write(lowranceRouteSource.RouteVersion);
            WriteString(writer, route.Name, MaxNameLength, Encoding.Unicode);
            if (UdbVersion(_usrVersion) >= 10) writer.Write(lowranceRouteSource.UidOrigin);

            // The count must equal the number of references written in the loop. Version 9 writes
            // the legacy uid of the exported waypoint with the point's GUID, version 10 the GUID.
            writer.Write(route.Waypoints.Count);
            foreach (var waypoint in route.Waypoints)
            {
                if (UdbVersion(_usrVersion) < 10)
                {
                    var lowranceWaypointSrc = (_waypoints.FirstOrDefault(p => p.GUID == waypoint.GUID) ?? waypoint).AssetSourceInformation as
                        GPSAssetSourceInformation.LowranceWaypointSourceInformation;

                    lowranceWaypointSrc.LegacyUid.Write(writer);
                }
                else
                {
                    writer.Write(waypoint.GUID.ToByteArray());
                }
            }
            writer.Write(route.Visible ? (byte) 1 : (byte) 0); // 1 = visible, 0 = hidden
            // Only udb 10 route records end with a timestamp; version 9 records end at the
            // visibility byte.
            if (UdbVersion(_usrVersion) >= 10) WriteLowranceDateTime(writer, route.Time);
        }

        private void WriteTrackPoint(BinaryWriter writer, TrailPoint trailPoint, bool firstInSegment)
        {
            // Points that carry Lowrance information are written with their own bytes and values;
            // other points get default information built from the segment-start flag and the depth
            // converted to feet.
            var trailPointSourceInformation = trailPoint.AssetSourceInformation as
                GPSAssetSourceInformation.LowranceTrailPointSourceInformation
                                              ?? GPSAssetSourceInformation.LowranceTrailPointSourceInformation
                                                      .DefaultTrailPointSourceInformationForExport(firstInSegment,
                                                      (float)LowranceUtils.cm_to_feet((int)trailPoint.Depth));

            writer.Write(trailPointSourceInformation.Byte1);
            writer.Write(trailPointSourceInformation.Byte2);
            writer.Write(trailPointSourceInformation.Byte3);

            
            // Time is whole seconds since the Unix epoch in UTC; the (int) cast drops fractions,
            // so a point 90.8 seconds after the epoch is written as 90.
            var dateEpoch = new DateTimeOffset(1970,1,1,0,0,0,new TimeSpan());
            var diffDate = trailPoint.Time - dateEpoch;

            var timeSeconds = (int)(diffDate.TotalSeconds);

            

            writer.Write(timeSeconds);

            // things need to be in radians
            writer.Write(trailPoint.Longitude.to_radians());
            writer.Write(trailPoint.Latitude.to_radians());

            // The values list is written as a 4-byte count, then each pair in order.
            writer.Write(trailPointSourceInformation.Values.Count);
            foreach (var value in trailPointSourceInformation.Values)
            {
                writer.Write(value.Item1);
                writer.Write(value.Item2);
            }
        }

        /// <summary>
        ///     Writes each track point; every point must carry Lowrance source information.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="trailPoints"></param>
        private void WriteOriginalTrackPoints(BinaryWriter writer, List<TrailPoint> trailPoints)
        {
            foreach (var trailPoint in trailPoints)
            {
                // Any point without Lowrance trail point information aborts the export, so
                // original points are never mixed with defaults.
                if (!(trailPoint.AssetSourceInformation is GPSAssetSourceInformation.LowranceTrailPointSourceInformation))
                {
                    throw new Exception("TrailPointImportInformation cannot be null");
                }
                // Because every point passed the check above, its own source information is used
                // and the false flag never reaches a default.
                WriteTrackPoint(writer, trailPoint, false);
            }
        }

        private void WriteTrack(BinaryWriter writer, Trail track)
        {
            // Throws when the trail's source information is not Lowrance trail information.
            var lowranceTrailSource =
                track.AssetSourceInformation as GPSAssetSourceInformation.LowranceTrailSourceInformation;
            if (lowranceTrailSource == null)
                throw new Exception("WriteTrack: trackImportInformation cannot be null");
            
            lowranceTrailSource.LegacyUid.Write(writer);
            // Usr version 6 writes trail records as version 6; every other usr version, including
            // 5, writes version 4.
            var trailVersion = _usrVersion == 6 ? 6 : 4;

            writer.Write((short)trailVersion);
            WriteString(writer, track.Name, MaxNameLength, Encoding.Unicode);
            writer.Write(lowranceTrailSource.Flags);
            writer.Write(track.Colour);
            WriteString(writer, track.Description, MaxCommentLength, Encoding.Unicode);
            WriteLowranceDateTime(writer, track.Time);
            writer.Write(track.Visible ? (byte)1 : (byte)0);
            writer.Write(lowranceTrailSource.Byte1);
            // For trail version 4 the data bytes follow as a count and then each value narrowed to
            // one byte; for version 6 neither branch runs and no data bytes are written.
            if (trailVersion == 5)
            {
                writer.Write(lowranceTrailSource.DataBytes.Count);
                foreach (var value in lowranceTrailSource.DataBytes)
                {
                    writer.Write(value);
                }
            }
            else if (trailVersion < 5)
            {
                writer.Write(lowranceTrailSource.DataBytes.Count);
                foreach (var value in lowranceTrailSource.DataBytes)
                {
                    writer.Write((byte)value);
                }
            }
            // When OriginalTrailPoints is set, those points are written and the trail's segments
            // are not written at all.
            if (lowranceTrailSource.OriginalTrailPoints != null)
            {
                writer.Write(lowranceTrailSource.OriginalTrailPoints.Count);
                WriteOriginalTrackPoints(writer,lowranceTrailSource.OriginalTrailPoints);
            }
            else
            {
                // flatten trail points
                writer.Write(track.TrailSegments.Sum(segment => segment.Count()));
                foreach (var segment in track.TrailSegments)
                {
                    // first trailPoint should encode segment start
                    for (int i = 0; i < segment.Count; i++)
                    {
                        WriteTrackPoint(writer,segment[i],i == 0);
                    }
                }

            }
        }
        
        private void WriteTracks(BinaryWriter writer)
        {
            writer.Write(_trails.Count);
            foreach (var track in _trails)
            {
                WriteTrack(writer,track);
            }
        }

        /// <summary>
        /// Maps the usr major version to the udb version written in the header: 4 gives 9, while 5
        /// or 6 gives 10.
        /// </summary>
        private static int UdbVersion(int majorVersion)
        {
            if (majorVersion < 5)
            {
                return 9;
            }
            return 10;
        }

        public void WriteFile(String fullFilename)
        {
            // FileMode.Create replaces any existing file; disposing the writer closes the stream
            // whether writing finishes or throws.
            using (
                var fileWriter =
                    new BinaryWriter(new FileStream(fullFilename, FileMode.Create)))
            {
                new LowranceUsrFile(_waypoints, _routes, _trails, _unitNumber, fullFilename, _usrVersion,
                    "LorroZo Data File Export");

                fileWriter.Write(_usrVersion);
                fileWriter.Write((short)0);
                // The udb version is an int, so it takes four bytes after the two shorts.
                fileWriter.Write(UdbVersion(_usrVersion));
                
                WriteString(fileWriter, "LorroZo Data File Export", MaxNameLength, Encoding.UTF8);
                // The date string uses local time, and the '/' in the format becomes the current
                // culture's date separator, while the timestamp after it is UTC.
                WriteString(fileWriter, DateTime.Now.ToString("MM/dd/yyyy"), MaxNameLength, Encoding.UTF8);
                WriteLowranceDateTime(fileWriter, DateTimeOffset.UtcNow); //LastModified

                // Unit number is four bytes; it is the same value that seeded the uid factory.
                fileWriter.Write(_unitNumber);
                WriteString(fileWriter, "Waypoints, routes, and trails", MaxCommentLength, Encoding.UTF8);

                // Section order is fixed: waypoints, routes, trails.
                WriteWaypoints(fileWriter);
                WriteRoutes(fileWriter);
                WriteTracks(fileWriter);
            }
        }

        public LowranceUsr4Exporter(List<Trail> trails, List<Waypoint> waypoints, List<Route> routes, short usrVersion,uint unitNumber,Func<long> sequenceNumberGenerator)
        {
            _trails = trails.Select(p => p.Clone() as Trail).ToList();
            _waypoints = waypoints.Select(p => p.Clone() as Waypoint ).ToList();
            _routes = routes.Select(p => p.Clone() as Route).ToList();
            _usrVersion = usrVersion;
            _unitNumber = unitNumber;
            _uidFactory = new GPSAssetSourceInformation.LowranceLegacyUidFactory(unitNumber, sequenceNumberGenerator);
            // Uids are drawn in this order: trails, then waypoints, then routes, so the
            // generator's sequence numbers follow that order.
            foreach (var trail in _trails.Where(trail => !(trail.AssetSourceInformation is GPSAssetSourceInformation.LowranceAssetSourceInformation)))
            {
                trail.AssetSourceInformation =
                    GPSAssetSourceInformation.LowranceTrailSourceInformation.CreateDefaultInformationForExport(usrVersion,_uidFactory.NewUid(),trail);
            }

            foreach (var waypoint in _waypoints.Where((waypoint => !(waypoint.AssetSourceInformation is GPSAssetSourceInformation.LowranceAssetSourceInformation))))
            {
                waypoint.AssetSourceInformation =
                    GPSAssetSourceInformation.LowranceWaypointSourceInformation.CreateDefaultInformationForExport(
                        usrVersion, _uidFactory.NewUid());
            }

            foreach (var route in _routes.Where((route => !(route.AssetSourceInformation is GPSAssetSourceInformation.LowranceAssetSourceInformation))))
            {
                route.AssetSourceInformation =
                    GPSAssetSourceInformation.LowranceRouteSourceInformation.CreateDefaultInformationForExport(
                        usrVersion, _uidFactory.NewUid());
                // Route points that match an exported waypoint by GUID share that waypoint's
                // source information, so a version 9 route refers to the same legacy uid the
                // waypoint record carries; unmatched points keep their own.
                foreach (var routePoint in route.Waypoints)
                {
                    var referenceWaypoint = _waypoints.FirstOrDefault(p => p.GUID == routePoint.GUID);
                    if (referenceWaypoint != null)
                    {
                        routePoint.AssetSourceInformation = referenceWaypoint.AssetSourceInformation;
                    }
                }
            }
        }
    }
}
