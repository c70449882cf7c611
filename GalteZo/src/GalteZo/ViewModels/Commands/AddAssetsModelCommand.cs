/*
 * Splits one mixed list of models into routes, waypoints and trails, and wraps an add command for
 * each group in a single undoable step. Execute adds waypoints, then routes, then trails. Restore
 * undoes routes, then waypoints, then trails.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets;
using GalteZo.Properties;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets.Trails;


namespace GalteZo.ViewModels.Commands
{
    public class AddAssetsModelCommand : ModelCommand
    {
        private readonly AddWaypointCommand _addWaypointsCommand;

        private readonly AddAssetsCommand _addTrailsCommand;
        private readonly AddRoutesCommand _addRoutesCommand;

        public AddAssetsModelCommand(List<GPSAsset> assetsToDelete)
        {
            // Filtering compares exact runtime types, so an asset whose type derives from Route,
            // Waypoint or Trail lands in none of the lists. A null input reaches every sub-command
            // as a null list.
            _addRoutesCommand = new AddRoutesCommand(
                WorkspaceViewModel.Instance.RouteCollectionViewModel,
                assetsToDelete?.Where(p => p.GetType() == typeof(Route)).Cast<Route>().ToList());
            _addWaypointsCommand = new AddWaypointCommand(
                WorkspaceViewModel.Instance.WaypointCollectionViewModel,
                assetsToDelete?.Where(p => p.GetType() == typeof(Waypoint)).Cast<Waypoint>().ToList());
            // Trails go through the generic add command, whose undo removes only the assets its
            // last Execute reported as added.
            _addTrailsCommand = new AddAssetsCommand(
                WorkspaceViewModel.Instance.TrailCollectionViewModel,
                assetsToDelete?.Where(p => p.GetType() == typeof(Trail)).ToList());

            Description = Resources.Commands_delete_assets_description;
            Execute = () =>
            {
                _addWaypointsCommand.Execute();
                _addRoutesCommand.Execute();
                _addTrailsCommand.Execute();
            };
            Restore = () =>
            {
                _addRoutesCommand.Restore();
                _addWaypointsCommand.Restore();
                _addTrailsCommand.Restore();
            };

        }
    }
}
