/*
 * Adds one or more routes to a route collection as one undoable step, bringing their waypoints
 * into the workspace waypoint collection along the way. The constructor sorts each route point by
 * GUID into points the workspace lacks and points it already holds. Of the points it already
 * holds, it keeps those that differ from the workspace copy, together with clones of the workspace
 * state. Execute adds the missing points, rebinds each route to the workspace's waypoint
 * instances, adds the routes and applies the differing values. Restore deletes what Execute added
 * and writes the cloned states back, using lists that Execute fills, so it must follow an Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;

namespace GalteZo.ViewModels.Commands
{
    public class AddRoutesCommand : ModelCommand
    {
        /// <summary>
        /// Wraps a single route in a one-item list and passes it to the list constructor.
        /// </summary>
        public AddRoutesCommand(RouteCollectionViewModel routeCollection, Route route) : this(routeCollection, new List<Route> { route })
        {
        }

        public AddRoutesCommand(RouteCollectionViewModel routeCollection, List<Route> routes)
        {
            var newRoutePoints = new List<Waypoint>();
            var existingRoutePoints = new List<Waypoint>();
            foreach (var route in routes)
            {
                foreach (var routePoint in route.Waypoints)
                {
                    // A GUID that appears in several routes, or twice in one route, is recorded
                    // only once, in whichever list it lands in.
                    if (WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(p =>
                            p.Model.GUID == routePoint.GUID) == null)
                    {
                        if (newRoutePoints.FirstOrDefault(p => p.GUID == routePoint.GUID) == null)
                        {
                            newRoutePoints.Add(routePoint);
                        }
                    }
                    else if (existingRoutePoints.FirstOrDefault(p => p.GUID == routePoint.GUID) == null)
                    {
                        existingRoutePoints.Add(routePoint);
                    }
                }
            }

            var updatedWaypoints = new List<Waypoint>();
            foreach (var waypoint in existingRoutePoints)
            {
                var existingWaypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                    p => p.Model.GUID == waypoint.GUID);
                // Only points for which Equals against the current workspace model returns false
                // are queued for update, so a point that matches adds no change.
                if (!waypoint.Equals(existingWaypoint?.Model))
                {
                    updatedWaypoints.Add(waypoint);
                }
            }

            var originalWaypoints = new List<Waypoint>();
            foreach (var waypoint in updatedWaypoints)
            {
                var existingWaypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                    p => p.Model.GUID == waypoint.GUID);
                if (existingWaypoint == null)
                {
                    throw new Exception("Original waypoint not found during update route command");
                }
                // Snapshots are taken at construction, before Execute runs, so Restore can write
                // back the values the workspace held at that moment.
                originalWaypoints.Add(existingWaypoint.Model.Clone() as Waypoint);
            }

            Description = "Add Routes";
            // Filled by Execute and read by Restore.
            List<GPSAsset> addedRoutePoints = null, addedRoutes = null;

            Execute = () =>
            {
                if (newRoutePoints.Any() || routes.Any())
                {
                    addedRoutePoints = WorkspaceViewModel.Instance.WaypointCollectionViewModel.AddAssets(newRoutePoints);

                    //Make sure points used in the actual route are the same instances of the points in the WPM
                    foreach (var route in routes)
                    {
                        for (var i = 0; i < route.Waypoints.Count; i++)
                        {
                            var wp = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                                    p => p.Model.GUID == route.Waypoints[i].GUID)?
                                .Model;
                            // The object cast makes this a plain reference null check, bypassing
                            // any == operator that Waypoint may define.
                            if ((object)wp != null)
                            {
                                route.Waypoints[i] = wp;
                            }
                        }
                    }

                    addedRoutes = routeCollection.AddAssets(routes);

                    // Applied after the routes are added, so the new values land on the instances
                    // the routes now share with the waypoint collection.
                    foreach (var waypoint in updatedWaypoints)
                    {
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointForGUID(waypoint.GUID)?
                            .Update(waypoint, true);
                    }
                }
            };

            Restore = () =>
            {
                if (newRoutePoints.Any() || routes.Any())
                {
                    routeCollection.DeleteAssets(addedRoutes);
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.DeleteAssets(addedRoutePoints);
                    foreach (var waypoint in originalWaypoints)
                    {
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointForGUID(waypoint.GUID)?
                            .Update(waypoint, true);
                    }
                }
            };
        }
    }
}
