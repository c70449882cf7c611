/*
 * Shows or hides a set of routes as one undoable step. Restore returns each route to its own
 * earlier visibility rather than toggling it.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Routes;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class UpdateRoutesVisibilityCommand : ModelCommand
    {
        private readonly List<Route> _originalRoutes;
        private readonly RouteCollectionViewModel _routeCollection;
        private readonly bool _visible;

        public UpdateRoutesVisibilityCommand(
            RouteCollectionViewModel routeCollection,
            List<Route> originalRoutes,
            bool visible)
        {
            _routeCollection = routeCollection;
            // These snapshots record each route's Visible value before Execute runs, and both
            // delegates use their GUIDs to find the current view models in the collection.
            _originalRoutes = new List<Route>(originalRoutes.Select(p => p.Clone() as Route));
            _visible = visible;
            Description = Resources.TrailEdit_modify_trails;

            // Example: with route A shown, route B hidden and visible set to true, Execute shows
            // both routes. Restore then shows A and hides B again.
            Execute = () =>
            {
                foreach (var rvm in _originalRoutes
                             .Select(route => _routeCollection.Assets
                                 .FirstOrDefault(p => p.Model.GUID == route.GUID))
                             .Where(vm => vm != null))
                {
                    rvm.Visible = _visible;
                }
            };

            Restore = () =>
            {
                // Get the actual route view models and restore those
                foreach (Route route in _originalRoutes)
                {
                    var rvm = _routeCollection.Assets
                        .FirstOrDefault(p => p.Model.GUID == route.GUID);
                    // Routes removed from the collection since construction are skipped, as they
                    // are in Execute.
                    if (rvm == null)
                    {
                        continue;
                    }

                    rvm.Visible = route.Visible;
                }
            };
        }
    }
}
