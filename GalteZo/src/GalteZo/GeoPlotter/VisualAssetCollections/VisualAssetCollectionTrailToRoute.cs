/*
 * Wraps one route-from-trail view model as the layer's only visual asset, added once at
 * construction. The layer's extent is always the route's extent, with no settings-based filtering.
 */
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;
using GalteZo.ViewModels;


namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    internal class VisualAssetCollectionTrailToRoute : VisualAssetCollection
    {
        private readonly RouteFromTrailViewModel _route;

        public VisualAssetCollectionTrailToRoute(RouteFromTrailViewModel route)
        {
            this._route = route;
            this.CreateAssets();
        }

        private void CreateAssets()
        {
            this.AddAsset(_route);
        }

        public override GeographicExtent Extent => _route.Extent;
    }
}
