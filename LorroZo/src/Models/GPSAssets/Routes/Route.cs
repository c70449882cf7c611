using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.Models.GPSAssets.Routes
{
    public class Route : GPSAsset
    {
        private readonly CompositeGeographicExtent _extent;
        private readonly List<Waypoint> _waypoints;
        private bool _visible;

        /// <summary>
        /// The waypoint sequence is copied; null gives an empty route.
        /// </summary>
        public Route(string name, Guid guid, IEnumerable<Waypoint> waypoints, IGPSAssetSourceInformation sourceInformation = null)
            : base(name, guid, sourceInformation)
        {
            _waypoints = waypoints == null ? new List<Waypoint>() : new List<Waypoint>(waypoints);
            _extent = new CompositeGeographicExtent(Waypoints);
        }

        private Route(Route old) : base(old)
        {
            // Shallow copy: the clone shares the same Waypoint objects with the original.
            _waypoints = new List<Waypoint>(old.Waypoints);
            _extent = new CompositeGeographicExtent(Waypoints);
            Visible = old.Visible;
        }

        public override GeographicExtent Extent
        {
            get { return _extent?.Extent; }
        }

        public override bool IsVisible
        {
            get { return Visible; }
        }

        //These are left public because they need to be fast
        public List<Waypoint> Waypoints
        {
            get { return _waypoints; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public void UpdateExtent()
        {
            // Passing null asks the composite extent to recompute; call it after editing Waypoints
            // directly.
            _extent?.ExtentProvidersChanged(null);
        }

        public void AddRoutePoints(IEnumerable<Waypoint> waypoints)
        {
            Waypoints.AddRange(waypoints);
            // Tells the extent which providers were added so it covers them; adding to Waypoints
            // without this leaves Extent stale.
            _extent.ExtentProvidersChanged(waypoints);
        }

        public override object Clone()
        {
            return new Route(this);
        }

        /// <summary>
        /// Same identity, or the same name over the same points (at least one). A route's Time is mostly
        /// unset, so name and time alone would make every new "NewRoute" a duplicate of an earlier one.
        /// </summary>
        public override bool IsDuplicate(GPSAsset other)
        {
            var rhs = other as Route;
            return rhs != null && (GUID == rhs.GUID || Name == rhs.Name && Waypoints.Count > 0 && Waypoints.Count == rhs.Waypoints.Count &&
                   Waypoints.Zip(rhs.Waypoints, (a, b) => a.IsDuplicate(b)).All(same => same));
        }
    }
}
