/*
 * A mutable list of GPS assets that reports the geographic extent of all of them, or of only the
 * visible ones. The extents are rebuilt from the current list each time they are read, so adds and
 * deletes show up right away.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;

namespace LorroZo.Models.GPSAssets
{
    public class GpsAssetCollection : IGeographicExtentProvider
    {
        private readonly List<GPSAsset> _assets;

        public GpsAssetCollection()
        {
            _assets = new List<GPSAsset>();
        }

        public List<GPSAsset> Assets
        {
            get { return _assets; }
        }

        public GeographicExtent Extent
        {
            get
            {
                // A new composite is built on every get, so no cached extent can go stale.
                var extent = new CompositeGeographicExtent(Assets);
                return extent == null ? null : extent.Extent;
            }
        }

        public GeographicExtent VisibleExtent
        {
            get
            {
                // Only assets whose IsVisible is true count toward this extent.
                var extent = new CompositeGeographicExtent(Assets?.Where(r => r.IsVisible));
                return extent == null ? null : extent.Extent;
            }
        }

        public void AddAssets(IEnumerable<GPSAsset> assets)
        {
            Assets.AddRange(assets);
        }

        /// <summary>
        /// Every entry equal to each given asset under == is removed, so repeated entries go too.
        /// Assets that are not in the list are ignored.
        /// </summary>
        public void DeleteAssets(IEnumerable<GPSAsset> assets)
        {
            foreach (GPSAsset asset in assets)
            {
                Assets.RemoveAll(t => t == asset);
            }
        }
    }
}
