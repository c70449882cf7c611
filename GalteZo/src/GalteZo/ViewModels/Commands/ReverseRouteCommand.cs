/*
 * Reverses the point order of a set of routes as an undoable step. Restore does the same as
 * Execute, because reversing twice gives back the original order.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalteZo.ViewModels.Commands
{
    public sealed class ReverseRouteCommand : ModelCommand
    {
        public ReverseRouteCommand(IEnumerable<RouteViewModel> routes)
        {
            {
                // Only the GUIDs are kept, and each run looks the view models up again in the
                // workspace. Routes that are no longer present return null and are skipped by the
                // null-conditional call.
                var routeGUIDS = routes.Select(route => route.Model.GUID).ToList();

                Execute = () =>
                {
                    var updatedRoutes = routeGUIDS
                        .Select(guid => WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == guid));
                    foreach (var route in updatedRoutes)
                    {
                        route?.ReverseRoute();
                    }
                };

                Restore = () =>
                {
                    var updatedRoutes = routeGUIDS
                        .Select(guid => WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == guid));
                    foreach (var route in updatedRoutes)
                    {
                        route?.ReverseRoute();
                    }
                };
            }
        }
    }
}
