/*
 * Builds the view model for a GPS asset by its exact runtime type, so a subclass of Waypoint,
 * Trail or Route matches none of the checks.
 */
using System;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace GalteZo.ViewModels
{
    class GpsAssetViewModelFactory
    {
        internal static GeoPlotter.VisualAsset CreateViewModelForAsset(GPSAsset asset)
        {
            // Only waypoints receive the workspace waypoint collection view model. Any other type
            // throws ArgumentOutOfRangeException.
            if (asset.GetType() == typeof(Waypoint))
                return new WaypointViewModel(asset as Waypoint, WorkspaceViewModel.Instance.WaypointCollectionViewModel);
            if (asset.GetType() == typeof(Trail))
                return new TrailViewModel(asset as Trail);
            if (asset.GetType() == typeof(Route))
                return new RouteViewModel(asset as Route);
            throw new ArgumentOutOfRangeException();
        }
    }
}
