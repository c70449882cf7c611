/*
 * Records an edit to a route, made on an editing copy, as one undoable step. The constructor
 * compares the copy with the route's view model by waypoint GUID. It stores the edited and
 * original name and visibility, the removed points with their old indices, the inserted points
 * with their new indices, and any waypoint changes. Execute and Restore replay those stored
 * differences on the route in the shared WorkspaceViewModel.Instance collections that has the same
 * GUID. Both delegates remove points before inserting, and they insert in ascending index order,
 * so each stored index lands in its final place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;

namespace GalteZo.ViewModels.Commands
{
    public class EditRouteCommand : ModelCommand
    {
        private readonly string _editedName;
        private readonly string _originalName;
        private readonly bool _originalVisibility;
        private readonly bool _editedVisibility;

        /// <summary>
        /// routeAdded marks a route created in the editor. For such a route, Execute uses the view
        /// model itself when the collection lacks it and adds the route to the route collection
        /// last, and Restore removes it from that collection.
        /// </summary>
        public EditRouteCommand(
            EditingRouteViewModel editingRoute,
            bool routeAdded
            )
        {
            _editedName = editingRoute.Name;

            _originalName = editingRoute.RouteViewModel.Name;

            _originalVisibility = editingRoute.RouteViewModel.Visible;

            _editedVisibility = editingRoute.Visible;

            RouteViewModel originalRouteVm = editingRoute.RouteViewModel;

            // A point counts as deleted when no point in the edited list refers to a waypoint with
            // the same GUID. Because matching is by GUID, a point that only moved within the route
            // is neither deleted nor added.
            List<RoutePointViewModel> deletedRoutePoints = originalRouteVm.RoutePoints.Where(routePoint =>
                editingRoute.RoutePoints.Select(p => p.WaypointViewModel).FirstOrDefault(
                    p => p.Model.GUID == routePoint.WaypointViewModel.Model.GUID) == null).ToList();

            // Keyed by each deleted point's index in the original route, in ascending order.
            // Restore reinserts in that order: for an original [A,D,B,E] with D at 1 and E at 3,
            // the trimmed [A,B] becomes [A,D,B] and then [A,D,B,E].
            SortedDictionary<int, Waypoint> deletedRoutePointIndices = new SortedDictionary<int, Waypoint>();

            foreach (RoutePointViewModel d in deletedRoutePoints)
            {
                deletedRoutePointIndices[originalRouteVm.RoutePoints.IndexOf(d)] = d.WaypointViewModel.Model;
            }

            // Deleted points whose waypoint exists only as a route point. Execute also removes
            // these waypoints from the waypoint collection, and Restore adds them back.
            List<Waypoint> routePointsOnly = new List<Waypoint>();

            foreach (var kvp in deletedRoutePointIndices)
            {
                if (kvp.Value.IsRoutePointOnly)
                {
                    routePointsOnly.Add(kvp.Value);
                }
            }

            List<EditingRoutePointViewModel> addedRoutePoints =
                editingRoute.RoutePoints.Where(
                    routePoint => originalRouteVm.RoutePoints.FirstOrDefault(
                        p => p.WaypointViewModel.Model.GUID == routePoint.WaypointViewModel.Model.GUID) == null).ToList();

            // Keyed by index in the edited list. Execute inserts in ascending order, so an edited
            // [A,X,B,Y] with X at 1 and Y at 3 turns the trimmed [A,B] into [A,X,B] and then
            // [A,X,B,Y].
            SortedDictionary<int, Waypoint> addedRoutePointIndices = new SortedDictionary<int, Waypoint>();

            foreach (EditingRoutePointViewModel i in addedRoutePoints)
            {
                addedRoutePointIndices[editingRoute.RoutePoints.IndexOf(i)] = i.WaypointViewModel.Model;
            }

            // Added points whose waypoint GUID is not yet in the workspace waypoint collection.
            // Execute adds these waypoints to the collection, and Restore deletes them.
            List<Waypoint> newWaypoints = addedRoutePointIndices.Where(
                    kvp =>
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                            p => p.Model.GUID == kvp.Value.GUID) == null).Select(kvp => kvp.Value).ToList();

            // The remaining edited points whose waypoints are not new. The loop below keeps only
            // those that differ from the collection's copy.
            List<Waypoint> editedWaypoints = editingRoute.RoutePoints.Where(routePoint =>
                !deletedRoutePoints.Contains(routePoint) && !newWaypoints.Contains(routePoint.WaypointViewModel.Model)).Select(
                    p => p.WaypointViewModel.Model).ToList();

            List<Waypoint> updatedWaypoints = new List<Waypoint>();

            foreach (Waypoint waypoint in editedWaypoints)
            {
                var oldWaypoint =
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                        p => p.Model.GUID == waypoint.GUID);

                // Kept and added points that are saved waypoints, whose model differs from the
                // collection's copy, are queued for update.
                if (!waypoint.Equals(oldWaypoint?.Model))
                {
                    updatedWaypoints.Add(waypoint);
                }
            }

            // Clones taken at construction of the collection's current waypoints. Restore writes
            // these pre-edit values back even after Execute has updated the waypoints.
            List<Waypoint> originalWaypoints = new List<Waypoint>();

            foreach (Waypoint waypoint in updatedWaypoints)
            {
                var currentWaypoint =
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                        p => p.Model.GUID == waypoint.GUID);

                // A queued waypoint with no collection copy has nothing to snapshot, so
                // construction stops with an exception.
                if (currentWaypoint == null)
                {
                    throw new Exception("Original waypoint not found during update route command");
                }

                originalWaypoints.Add(currentWaypoint.Model.Clone() as Waypoint);
            }

            Execute = delegate
            {
                var route = WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(
                   p => p.Model.GUID == originalRouteVm.Model.GUID);

                // A route made in the editor is not yet in the collection on its first run, so its
                // own view model is used.
                if (route == null && routeAdded)
                {
                    route = originalRouteVm;
                }

                // The route is looked up by GUID on each run; unless it was created in the editor,
                // if it is no longer in the collection the whole step does nothing.
                if (route == null)
                {
                    return;
                }

                route.Name = _editedName;

                route.Visible = _editedVisibility;

                // Points are removed by waypoint, not by index, so the order of removal does not
                // matter.
                foreach (var kvp in deletedRoutePointIndices)
                {
                    route.RemoveRoutePoint(kvp.Value);
                }

                WorkspaceViewModel.Instance.WaypointCollectionViewModel.DeleteAssets(routePointsOnly);
                WorkspaceViewModel.Instance.WaypointCollectionViewModel.AddAssets(newWaypoints);

                // The waypoint is fetched from the collection after AddAssets, so the route
                // receives the collection's model for that GUID. A null lookup result is passed to
                // AddRoutePoint unchanged.
                foreach (var kvp in addedRoutePointIndices)
                {
                    var waypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                        p => p.Model.GUID == kvp.Value.GUID)?.Model;

                    route.AddRoutePoint(waypoint, kvp.Key);
                }

                foreach (Waypoint waypoint in updatedWaypoints)
                {
                    // Each changed waypoint is applied to the collection entry with its GUID;
                    // entries no longer present are skipped.
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointForGUID(waypoint.GUID)?.Update(waypoint, true);
                }

                WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointsUpdated();

                // The route is added to the collection only after its points are in place.
                if (routeAdded)
                {
                    WorkspaceViewModel.Instance.RouteCollectionViewModel.AddAssets(new List<Route>() { route.Model });
                }
            };
            Restore = delegate
            {
                var route = WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(
                   p => p.Model.GUID == originalRouteVm.Model.GUID);

                if (route == null)
                {
                    return;
                }

                route.Name = _originalName;

                route.Visible = _originalVisibility;

                // The route leaves the collection first, but the local reference is still used to
                // take its points back to their original state.
                if (routeAdded)
                {
                    WorkspaceViewModel.Instance.RouteCollectionViewModel.DeleteAssets(new List<Route>() { route.Model });
                }

                foreach (var kvp in addedRoutePointIndices)
                {
                    route.RemoveRoutePoint(kvp.Value);
                }

                WorkspaceViewModel.Instance.WaypointCollectionViewModel.DeleteAssets(newWaypoints);
                WorkspaceViewModel.Instance.WaypointCollectionViewModel.AddAssets(routePointsOnly);

                foreach (var kvp in deletedRoutePointIndices)
                {
                    route.AddRoutePoint(kvp.Value, kvp.Key);
                }

                // Writes back the clones taken at construction.
                foreach (Waypoint waypoint in originalWaypoints)
                {
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointForGUID(waypoint.GUID)?.Update(waypoint, true);
                }

                WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointsUpdated();
            };
        }
    }
}
