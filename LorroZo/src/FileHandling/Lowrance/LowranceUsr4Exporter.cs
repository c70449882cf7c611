/*
 * Serializes trails, waypoints and routes into a Lowrance USR binary file through a BinaryWriter.
 * The constructor works on cloned lists and gives any item lacking source information a default
 * Lowrance record with a fresh legacy UID, because every writer method reads those records back.
 * WriteFile then emits a header followed by the waypoint, route and trail sections, in that order,
 * each prefixed with its item count. The USR version passed in steers the layout: versions below 5
 * map to data stream version 9 and omit GUIDs, while versions 5 and up map to 10 and include them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.Lowrance
{
    public class LowranceUsr4Exporter
    {
        public LowranceUsr4Exporter(List<Trail> trails, List<Waypoint> waypoints, List<Route> routes, short usrVersion, uint unitNumber, Func<long> sequenceNumberGenerator)
        {
            // The exporter keeps its own lists built from Clone results, and every later
            // assignment targets the items in these lists.
            _trails = new List<Trail>(trails.Select(p => (Trail)p.Clone()));
            _waypoints = new List<Waypoint>(waypoints.Select(p => (Waypoint)p.Clone()));
            _routes = new List<Route>(routes.Select(p => (Route)p.Clone()));
            _usrVersion = usrVersion;
            _unitNumber = unitNumber;
            // One UID factory, seeded with the unit number and the caller's sequence generator,
            // serves all three asset kinds, so default records draw successive UIDs in the order
            // trails, waypoints, routes.
            _legacyGuidFactory =
                new GPSAssetSourceInformation.LowranceLegacyUidFactory(unitNumber, sequenceNumberGenerator);
            //Set Default Information
            foreach (var trail in _trails.Where(p => p.AssetSourceInformation == null))
            {
                trail.AssetSourceInformation = GPSAssetSourceInformation.LowranceTrailSourceInformation.CreateDefaultInformationForExport(usrVersion, _legacyGuidFactory.NewUid(), trail);
            }
            //Set Default Information
            foreach (var waypoint in _waypoints.Where(p => p.AssetSourceInformation == null))
            {
                waypoint.AssetSourceInformation = GPSAssetSourceInformation.LowranceWaypointSourceInformation.CreateDefaultInformationForExport(usrVersion, _legacyGuidFactory.NewUid());
            }
            // Route points are given the source information of the exported waypoint they equal,
            // so that a version 9 file can write their legacy UIDs; this relinking runs only for
            // routes that had no source information of their own.
            foreach (var route in _routes.Where(p => p.AssetSourceInformation == null))
            {
                route.AssetSourceInformation = GPSAssetSourceInformation.LowranceRouteSourceInformation.CreateDefaultInformationForExport(usrVersion, _legacyGuidFactory.NewUid());
                foreach (var pt in route.Waypoints)
                {
                    // If no exported waypoint equals the route point, the point's existing source
                    // information is left as it was.
                    var waypoint = _waypoints.FirstOrDefault(p => p.Equals(pt));
                    if (waypoint != null)
                        pt.AssetSourceInformation = waypoint.AssetSourceInformation;
                }
            }
        }

        #region Private

        private readonly List<Trail> _trails;
        private readonly List<Waypoint> _waypoints;
        private readonly List<Route> _routes;
        private readonly short _usrVersion;
        private readonly GPSAssetSourceInformation.LowranceLegacyUidFactory _legacyGuidFactory;
        private readonly uint _unitNumber;

        /// <summary>
        /// Writes the Julian day followed by the milliseconds within that day, both computed by
        /// LowranceUtils, then a constant byte 1.
        /// </summary>
        private static void writeDateTimeOffset(BinaryWriter writer, DateTimeOffset timestamp)
        {
            writer.Write(LowranceUtils.JulianDayFromDateTimeOffset(timestamp));
            writer.Write(LowranceUtils.JulianMillisecondsFromDateTimeOffset(timestamp));
            writer.Write((byte)1);
        }

        /// <summary>
        /// Writes an int32 byte count and then the encoded bytes, with no terminator; null or empty
        /// text becomes a lone int32 zero. maxLength limits characters, not bytes: "Dock" under
        /// Encoding.Unicode with a limit of 200 gives a count of 8 followed by 8 bytes.
        /// </summary>
        private static void writeString(BinaryWriter writer, string str, int maxLength, Encoding en)
        {
            if (string.IsNullOrEmpty(str))
            {
                writer.Write(0);
                return;
            }
            var cut = str.Substring(0, Math.Min(maxLength, str.Length));
            var len = en.GetByteCount(cut);
            var bytes = new byte[len];
            en.GetBytes(cut, 0, cut.Length, bytes, 0);
            writer.Write(len);
            writer.Write(bytes);
        }

        private void writeWaypoint(BinaryWriter writer, Waypoint wp)
        {
            // Version 10 layouts lead with the 16-byte GUID; version 9 records start directly at
            // the legacy UID.
            if (usrVersionToInt(_usrVersion) >= 10)
                writer.Write(wp.GUID.ToByteArray());
            var address = wp.AssetSourceInformation as GPSAssetSourceInformation.LowranceWaypointSourceInformation;
            address.LegacyUid.Write(writer);
            writer.Write(address.WaypointVersion);
            writeString(writer, wp.Name, 200, Encoding.Unicode);
            if (usrVersionToInt(_usrVersion) >= 10)
                writer.Write(address.UidOrigin);
            writer.Write(LowranceUtils.longitude_degree_to_lowrance_mercator_meter(wp.Longitude));
            writer.Write(LowranceUtils.latitude_degree_to_lowrance_mercator_meter(wp.Latitude));
            // Route-point-only takes priority over the display status; a waypoint that is neither
            // hidden nor icon-only is shown with name and symbol.
            var iconStatus = wp.IsRoutePointOnly
                ? LowranceWaypointSymbolConverter.LowranceWaypointIconStatus.DisplayedAsRoutePoint
                : wp.DisplayStatus == Waypoint.WaypointDisplayStatus.Hidden
                    ? LowranceWaypointSymbolConverter.LowranceWaypointIconStatus.DontDisplayOnMap
                    : wp.DisplayStatus == Waypoint.WaypointDisplayStatus.ShowIcon
                        ? LowranceWaypointSymbolConverter.LowranceWaypointIconStatus.SymbolOnly
                        : LowranceWaypointSymbolConverter.LowranceWaypointIconStatus.NameAndSymbol;
            writer.Write((int)iconStatus);
            writer.Write((short)wp.Symbol);
            writer.Write((short)wp.Colour);
            writeString(writer, !string.IsNullOrEmpty(wp.Description) ? wp.Description : string.Empty, int.MaxValue, Encoding.Unicode);
            // The proximity radius is stored in nautical miles and the depth in feet, both as
            // 32-bit floats; DepthCm is truncated to whole centimetres before the conversion.
            writer.Write((float)LowranceUtils.metres_to_nautical_miles(wp.ProximityAlarm));
            writeDateTimeOffset(writer, wp.Time);
            writer.Write((float)LowranceUtils.cm_to_feet((int)wp.DepthCm));
            // The last three fields are copied unchanged from the waypoint's source record.
            writer.Write(address.GRI);
            writer.Write(address.TdAOrg);
            writer.Write(address.TdBOrg);
        }

        private void writeWaypoints(BinaryWriter writer)
        {
            // Each section is its int32 item count followed by the items, which tells a reader how
            // many records come next.
            writer.Write(_waypoints.Count);
            foreach (var waypoint in _waypoints)
            {
                writeWaypoint(writer, waypoint);
            }
        }

        private void writeRoutes(BinaryWriter writer)
        {
            writer.Write(_routes.Count);
            foreach (var route in _routes)
            {
                writeRoute(writer, route);
            }
        }

        private void writeRoute(BinaryWriter writer, Route route)
        {
            if (usrVersionToInt(_usrVersion) >= 10)
                writer.Write(route.GUID.ToByteArray());
            var address = route.AssetSourceInformation as GPSAssetSourceInformation.LowranceRouteSourceInformation;
            address.LegacyUid.Write(writer);
            writer.Write(address.RouteVersion);
            writeString(writer, route.Name, 200, Encoding.Unicode);
            if(usrVersionToInt(_usrVersion) >= 10)
                writer.Write(address.UidOrigin);
            // Route points are referenced rather than embedded: version 10 writes each point's
            // GUID, and version 9 writes its legacy UID from the source record that the
            // constructor may have linked.
            writer.Write(route.Waypoints.Count);
            foreach (var waypoint in route.Waypoints)
            {
                if (usrVersionToInt(_usrVersion) >= 10)
                {
                    writer.Write(waypoint.GUID.ToByteArray());
                    continue;
                }
                var wpAddress = waypoint.AssetSourceInformation as GPSAssetSourceInformation.LowranceWaypointSourceInformation;
                wpAddress.LegacyUid.Write(writer);
            }
            writer.Write(route.Visible ? (byte)1 : (byte)0);
            // Only version 10 routes carry a timestamp after the visibility byte.
            if (usrVersionToInt(_usrVersion) >= 10)
            {
                writeDateTimeOffset(writer, route.Time);
            }
        }

        private void writeTrailPoint(BinaryWriter writer, TrailPoint trailPoint, bool first)
        {
            // A point without Lowrance trail point source information gets a default record built
            // from the first-in-segment flag and the point's depth.
            var address =
                trailPoint.AssetSourceInformation as
                    GPSAssetSourceInformation.LowranceTrailPointSourceInformation
                ?? GPSAssetSourceInformation.LowranceTrailPointSourceInformation.DefaultTrailPointSourceInformationForExport(first, trailPoint.Depth);
            writer.Write(address.Byte1);
            writer.Write(address.Byte2);
            writer.Write(address.Byte3);
            // Time is stored as whole seconds since the Unix epoch in an int32, so fractions of a
            // second are dropped.
            var timestamp = (int)(trailPoint.Time - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds;
            writer.Write(timestamp);
            // Coordinates are written in radians, longitude first, unlike waypoints, which use
            // Lowrance mercator metres.
            writer.Write(MathUtils.to_radians(trailPoint.Longitude));
            writer.Write(MathUtils.to_radians(trailPoint.Latitude));
            // The count of value pairs is written first, then each pair in its stored order.
            writer.Write(address.Values.Count);
            foreach (var val in address.Values)
            {
                writer.Write(val.Item1);
                writer.Write(val.Item2);
            }
        }

        private void writeTrailPoints(BinaryWriter writer, List<TrailPoint> trailPoints)
        {
            // Stored original points are written as they are, so each one must already carry
            // Lowrance trail point source information; the check throws before that point's bytes
            // are written, leaving earlier points already in the file.
            foreach (var trailPoint in trailPoints)
            {
                if (!(trailPoint.AssetSourceInformation is GPSAssetSourceInformation.LowranceTrailPointSourceInformation))
                    throw new Exception("Invalid Trail Point source information or no source information");
                writeTrailPoint(writer, trailPoint, false);
            }
        }

        private void writeTrail(BinaryWriter writer, Trail trail)
        {
            var address =
                trail.AssetSourceInformation as GPSAssetSourceInformation.LowranceTrailSourceInformation;
            if (address == null)
                throw new Exception("Invalid Trail Source Information");
            address.LegacyUid.Write(writer);
            // Trail records use version 6 only for USR version 6 and version 4 otherwise. With
            // version 4, each data entry is narrowed to one byte; with version 6, neither data
            // branch runs and no data block is written.
            var version = _usrVersion == 6 ? 6 : 4;
            writer.Write((short)version);
            writeString(writer, trail.Name, 200, Encoding.Unicode);
            writer.Write(address.Flags);
            writer.Write(trail.Colour);
            writeString(writer, trail.Description, int.MaxValue, Encoding.Unicode);
            writeDateTimeOffset(writer, trail.Time);
            writer.Write(trail.Visible ? (byte)1 : (byte)0);
            writer.Write(address.Byte1);
            if (version == 5)
            {
                writer.Write(address.DataBytes.Count);
                foreach (int b in address.DataBytes)
                {
                    writer.Write(b);
                }
            }
            else if (version < 5)
            {
                writer.Write(address.DataBytes.Count);
                foreach (int b in address.DataBytes)
                {
                    writer.Write((byte)b);
                }
            }
            // When the trail carries its original points, they replace the segments entirely, and
            // the method returns after writing them.
            if (address.OriginalTrailPoints != null)
            {
                writer.Write(address.OriginalTrailPoints.Count);
                writeTrailPoints(writer, address.OriginalTrailPoints);
                return;
            }
            // Segments are flattened under one total count, and the first flag marks the start of
            // each segment. For example, segments of 3 and 2 points give a count of 5 and the
            // flags true, false, false, true, false.
            writer.Write(trail.TrailSegments.Sum(p => p.Count));
            foreach (var segment in trail.TrailSegments)
            {
                for (var i = 0; i < segment.Count; i++)
                {
                    writeTrailPoint(writer, segment[i], i == 0);
                }
            }
        }

        private void writeTrails(BinaryWriter writer)
        {
            writer.Write(_trails.Count);
            foreach (var trail in _trails)
            {
                writeTrail(writer, trail);
            }
        }

        /// <summary>
        /// Maps the USR file version to the data stream version: 4 or lower gives 9, and 5 or
        /// higher gives 10. Every layout branch in this class tests the result against 10.
        /// </summary>
        private static int usrVersionToInt(short userVersion)
        {
            return userVersion < 5 ? 9 : 10;
        }
        #endregion

        #region Public

        /// <exception cref="System.IO.IOException"></exception>
        public void WriteFile(string fullFilename)
        {
            // FileMode.Create replaces any existing file, and the using block closes the stream
            // even if a write throws.
            using (var writer = new BinaryWriter(new FileStream(fullFilename, FileMode.Create)))
            {
                var usrFile = new LowranceUsrFile(_waypoints, _routes, _trails, _unitNumber, fullFilename, _usrVersion, "LorroZo");
                // The header is written in this order: USR version, a zero short, the data stream
                // version, the creator name, the local date as day/month/year text, the current
                // UTC timestamp, the unit number and a fixed text field. The three sections follow
                // it.
                writer.Write(_usrVersion);
                writer.Write((short)0);
                writer.Write(usrVersionToInt(_usrVersion));
                writeString(writer, "LorroZo", 200, Encoding.UTF8);
                writeString(writer, DateTime.Now.ToString("dd/MM/yyyy"), 200, Encoding.UTF8);
                writeDateTimeOffset(writer, DateTimeOffset.UtcNow);
                writer.Write(_unitNumber);
                writeString(writer, "https://github.com/mwbryant/LorroZo", int.MaxValue, Encoding.UTF8);
                writeWaypoints(writer);
                writeRoutes(writer);
                writeTrails(writer);
            }
        }

        #endregion Public
    }
}
