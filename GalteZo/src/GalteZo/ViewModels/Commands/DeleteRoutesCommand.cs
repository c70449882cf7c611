/*
 * Removes routes as one undoable step, together with their waypoints flagged as route-point-only,
 * and adds both back on Restore.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class DeleteRoutesCommand : ModelCommand
    {
        public DeleteRoutesCommand(RouteCollectionViewModel routeCollection, List<Route> assets)
        {
            Description = Resources.Routes_delete_routes;
            // The caller's list is copied into a new list, so later changes to that list do not
            // alter what is deleted or restored.
            var deletedAssets = new List<GPSAsset>(assets);
            var deletedRoutePoints = new List<Waypoint>();
            foreach (var route in assets)
            {
                // Ordinary waypoints used by the routes stay in the workspace. Only points whose
                // IsRoutePointOnly flag is set when the command is built are collected.
                deletedRoutePoints.AddRange(route.Waypoints.Where(p => p.IsRoutePointOnly));
            }

            Execute = () =>
            {
                if (deletedAssets.Any())
                {
                    routeCollection.DeleteAssets(deletedAssets);
                }

                if (deletedRoutePoints.Any())
                {
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.DeleteAssets(deletedRoutePoints);
                }
            };

            Restore = () =>
            {
                // Restore runs in the reverse order of Execute, so the waypoints come back before
                // the routes that reference them.
                if (deletedRoutePoints.Any())
                {
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.AddAssets(deletedRoutePoints);
                }

                if (deletedAssets.Any())
                {
                    routeCollection.AddAssets(deletedAssets);
                }
            };
        }
    }
}
