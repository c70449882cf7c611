/*
 * Holds the parsed contents of one Lowrance USR file: the waypoint, route and trail lists, serial
 * number, filename, major version and title. The combined extent is built once in the constructor
 * from AllAssets. The list properties have no setters, but the lists themselves can still be
 * changed through them. The extent composite is not rebuilt afterwards.
 */
using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.Models.GPSAssets
{
    public class LowranceUsrFile : IGeographicExtentProvider
    {
        private readonly string _filename;
        private readonly int _majorVersion;
        private readonly CompositeGeographicExtent _extent;
        private uint _serialNumber;
        private readonly List<Waypoint> _waypoints;
        private readonly List<Route> _routes;
        private readonly List<Trail> _trails;
        private string _fileTitle;
        /// <summary>
        /// When the caller passes no title, the fixed default shown here is used.
        /// </summary>
        public LowranceUsrFile(List<Waypoint> waypoints, List<Route> routes, List<Trail> trails, uint serialNumber,
            string filename, int majorVersion, string fileTitle = "LorroZo Data File Export")
        {
            _waypoints = waypoints;
            _routes = routes;
            _trails = trails;
            // This must come after the three list fields are assigned, because AllAssets reads
            // them through the properties. Moved earlier, it would see null lists and cover
            // nothing.
            _extent = new CompositeGeographicExtent(AllAssets());
            SerialNumber = serialNumber;
            _filename = filename;
            _majorVersion = majorVersion;
            FileTitle = fileTitle;
        }

        public string Filename
        {
            get { return _filename; }
        }

        public int MajorVersion
        {
            get { return _majorVersion; }
        }

        public GeographicExtent Extent
        {
            get
            {
                // Covers the assets in the lists given at construction.
                return _extent == null ? null : _extent.Extent;
            }
        }

        /// <summary>
        /// Returns a new list each call: waypoints first, then trails, then routes. Any list that
        /// is null is skipped, so the result is empty when all three are null.
        /// </summary>
        public List<GPSAsset> AllAssets()
        {
            var all = new List<GPSAsset>();
            if (Waypoints != null)
                all.AddRange(Waypoints);
            if (Trails != null)
                all.AddRange(Trails);
            if (Routes != null)
                all.AddRange(Routes);
            return all;
        }

        // These are declared readonly because if we rewrite the lowrance file
        // it will require an update of all the source information
        public List<Waypoint> Waypoints
        {
            get { return _waypoints; }
        }

        public List<Route> Routes
        {
            get { return _routes; }
        }

        public List<Trail> Trails
        {
            get { return _trails; }
        }

        /// <summary>
        /// Unlike the filename and version, the serial number can be changed after construction.
        /// </summary>
        public uint SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// A short varable length string not really used yet
        /// </summary>
        public string FileTitle
        {
            get { return _fileTitle; }
            set { _fileTitle = value; }
        }
    }
}
