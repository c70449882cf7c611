using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;

namespace GalteZo.ViewModels.Commands
{
    /// <summary>
    /// Undoable deletion of waypoints that also pulls them out of every route using them, and puts
    /// them back at their old positions on restore.
    /// </summary>
    public class DeleteWaypointsCommand : ModelCommand
    {
        public DeleteWaypointsCommand(WaypointCollectionViewModel waypointCollection, List<Waypoint> waypoints)
        {
            // Set description.
            Description = "Delete waypoints";

            // Create a dict of route guid to dict of route point indices pointing to the route point waypoint guid.
            // Used for restoring deleted waypoints
            var deletedRoutePoints = new Dictionary<System.Guid, SortedDictionary<int, System.Guid>>();

            // Route membership is captured once, at construction, so Execute and Restore always
            // replay the same positions.
            foreach (var route in WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets)
            {
                // Find all of the routes with at least one point to be deleted.
                foreach (var waypointIndex in waypoints.Select(waypoint => route.IndexOfWaypoint(waypoint)).Where(waypointIndex => waypointIndex != -1))
                {
                    // Only routes that contain at least one of the waypoints get an entry; an
                    // empty selection leaves the map empty and Execute only deletes.
                    if (!deletedRoutePoints.ContainsKey(route.Model.GUID))
                    {
                        deletedRoutePoints[route.Model.GUID] = new SortedDictionary<int, System.Guid>();
                    }
                    // Keyed by index so the sorted order is ascending. Restore re-inserts lowest
                    // index first, so each insert lands where it was. For example, points at 2 and
                    // 5 return to 2, then 5.
                    deletedRoutePoints[route.Model.GUID][waypointIndex] = route.RoutePoints[waypointIndex].WaypointViewModel.Model.GUID;
                }
            }

            // create execute delegate.
            Execute = () =>
                          {
                              // Remove the waypoints from any routes.
                              foreach (var kvp in deletedRoutePoints)
                              {
                                  // Routes and waypoints are looked up by GUID each time rather
                                  // than held, so the living view models are used even after other
                                  // commands replaced them.
                                  foreach (var waypointGuid in kvp.Value)
                                  {
                                      // Find the route
                                      var route = WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == kvp.Key);
                                      if (route == null)
                                      {
                                          // A missing route or waypoint throws rather than
                                          // skipping, so a half-applied command is not silently
                                          // treated as done.
                                          throw new System.Exception("Route not found during waypoint removal");
                                      }

                                      // Find the waypoint
                                      var waypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == waypointGuid.Value);
                                      if (waypoint == null)
                                      {
                                          throw new System.Exception("Waypoint not found during restore waypoint to route");
                                      }

                                      // Remove the waypoint from the route.
                                      route.RemoveRoutePoint(waypoint.Model);
                                  }
                              }

                              // Delete the waypoints.
                              waypointCollection.DeleteAssets(waypoints);
                          };

            // create restore delegate.
            Restore = () =>
            {
                // Re-add waypoints.
                waypointCollection.AddAssets(waypoints);

                // Re-add waypoint to routes.
                foreach (var kvp in deletedRoutePoints)
                {
                    // Find the route
                    var route = WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == kvp.Key);
                    // Restore re-adds the waypoints before touching routes, because route points
                    // are resolved from the waypoint collection by GUID.
                    if (route == null)
                    {
                        throw new System.Exception("Route not found during waypoint restore");
                    }

                    // Iterate through all waypoints to restore.
                    foreach (var guid in kvp.Value)
                    {
                        // Find the waypoint
                        var waypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == guid.Value);
                        if (waypoint == null)
                        {
                            throw new System.Exception("Waypoint not found during restore waypoint to route");
                        }

                        // Add the waypoint.
                        route.AddRoutePoint(waypoint.Model, guid.Key);
                    }
                }
            };
        }
    }
}
