/*
 * Summarises a batch of imported GPS assets for a dialog. The constructor splits the batch by
 * runtime type into waypoints, trails and routes. It counts imported trails and routes that
 * duplicate an asset already in WorkspaceModel.Instance, and leaves waypoint duplicate counting to
 * DuplicateWaypointManagerWindowViewModel. From these counts it builds the three summary strings
 * and HasDuplicates. ManageDuplicates opens a modal window over the imported waypoints that are
 * already in the workspace.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.Models;

namespace GalteZo.ViewModels;

public class DuplicateAssetsOnImportDialogViewModel : DialogPopupViewModel
{
    private readonly List<GPSAsset> _importedAssets;
    private readonly DuplicateWaypointManagerWindowViewModel _duplicateWaypointManagerWindowViewModel;
    private readonly List<Waypoint> _waypoints;
    private readonly List<Trail> _trails;
    private readonly List<Route> _routes;
    private string _waypointsLoaded;

    public string WaypointsLoaded
    {
        get => _waypointsLoaded;
        private set { _waypointsLoaded = value; NotifyPropertyChanged(nameof(WaypointsLoaded)); }
    }
    public string TrailsLoaded { get; }

    public string RoutesLoaded { get; }

    public bool HasDuplicates { get; }

    public DuplicateAssetsOnImportDialogViewModel(List<GPSAsset> importedAssets)
    {
        _importedAssets = importedAssets;
        _waypoints = _importedAssets.Where(p => p is Waypoint).Cast<Waypoint>().ToList();
        _trails = _importedAssets.Where(p => p is Trail).Cast<Trail>().ToList();
        _routes = _importedAssets.Where(p => p is Route).Cast<Route>().ToList();
        // Each imported trail counts once if any workspace trail reports IsDuplicate for it. With
        // 3 imported trails of which 2 match, TrailsLoaded reads "3 Trails Loaded (2 duplicates)".
        int nDuplicateTrails = _importedAssets.Where(p => p is Trail).Count(trail =>
            WorkspaceModel.Instance.Trails.Assets.FirstOrDefault(p => p.IsDuplicate(trail)) != null);
        int nDuplicateRoutes = _importedAssets.Where(p => p is Route).Count(route =>
            WorkspaceModel.Instance.Routes.Assets.FirstOrDefault(p => p.IsDuplicate(route)) != null);
        // Waypoint duplicate counting is delegated to the manager view model.
        _duplicateWaypointManagerWindowViewModel = new DuplicateWaypointManagerWindowViewModel(_waypoints);
        _waypointsLoaded = $"{_waypoints.Count} Waypoints Loaded ({_duplicateWaypointManagerWindowViewModel.NumberOfDuplicates} duplicates)";
        TrailsLoaded = $"{_trails.Count} Trails Loaded ({nDuplicateTrails} duplicates)";
        RoutesLoaded = $"{_routes.Count} Routes Loaded ({nDuplicateRoutes} duplicates)";
        // True when any of the three duplicate counts is above zero.
        HasDuplicates = _duplicateWaypointManagerWindowViewModel.NumberOfDuplicates + nDuplicateTrails + nDuplicateRoutes > 0;

    }

    /// <summary>
    /// A new command is built on each read, and it is enabled only when at least one waypoint was
    /// imported.
    /// </summary>
    public ICommand ManageDuplicatesCommand => new DelegateCommand((p) => ManageDuplicates(), p => _waypoints.Count > 0);
    private void ManageDuplicates()
    {
        // Only imported waypoints that compare equal with == to a waypoint in the workspace list
        // are passed on. ShowDialog blocks until the window closes, and its result is discarded.
        _ = new DuplicateWaypointsManagementWindow
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Application.Current.MainWindow,
            DataContext = new DuplicateWaypointManagerWindowViewModel(_waypoints.Where(p => WorkspaceModel.Instance.Waypoints.Assets.Any(q => q == p)).ToList())
        }.ShowDialog();
    }

    protected override void OK()
    {
        base.OK();
    }
}
