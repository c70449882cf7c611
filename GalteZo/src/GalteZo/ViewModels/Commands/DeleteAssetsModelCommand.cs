/*
 * Turns a selection of map view models into one undoable delete. Each route, waypoint and trail
 * view model is matched by exact type, mapped to its Model, and handed to the delete command for
 * the matching collection. Execute deletes waypoints, then routes, then trails. Restore re-adds
 * routes, then waypoints, then trails.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets;
using GalteZo.GeoPlotter;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class DeleteAssetsModelCommand: ModelCommand
    {
        private readonly DeleteWaypointsCommand _deleteWaypointsCommand;
        private readonly DeleteAssetsCommand _deleteTrailsCommand;
        private readonly DeleteRoutesCommand _deleteRoutesCommand;

        public DeleteAssetsModelCommand(List<VisualAsset> assetsToDelete)
        {
            // Items of any other view model type, including types derived from these three, are
            // dropped here and are not deleted.
            _deleteRoutesCommand=new DeleteRoutesCommand(WorkspaceViewModel.Instance.RouteCollectionViewModel,
                assetsToDelete?.Where(p=>p.GetType()== typeof(RouteViewModel)).Cast<RouteViewModel>().Select(p=>p.Model).ToList());
            _deleteWaypointsCommand =new DeleteWaypointsCommand(WorkspaceViewModel.Instance.WaypointCollectionViewModel,
                assetsToDelete?.Where(p=>p.GetType()== typeof(WaypointViewModel)).Cast<WaypointViewModel>().Select(p=>p.Model).ToList());
            // The extra Cast is needed because the generic delete command takes a List of GPSAsset
            // rather than the Model's own type.
            _deleteTrailsCommand = new DeleteAssetsCommand(WorkspaceViewModel.Instance.TrailCollectionViewModel, 
                assetsToDelete?.Where(p=>p.GetType()== typeof(TrailViewModel)).Cast<TrailViewModel>().Select(p=>p.Model).Cast<GPSAsset>().ToList());

            Description = Resources.Commands_delete_assets_description;
            Execute = () =>
            {
                _deleteWaypointsCommand.Execute();
                _deleteRoutesCommand.Execute();
                _deleteTrailsCommand.Execute();
            };
            Restore = () =>
            {
                _deleteRoutesCommand.Restore();
                _deleteWaypointsCommand.Restore();
                _deleteTrailsCommand.Restore();
            };
        }
    }
}
