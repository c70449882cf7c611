/*
 * Exports the workspace's waypoints, routes and trails to a file picked in a save dialog, writing
 * Lowrance USR, GPX, CSV or KMZ according to the chosen extension. Save can be reached through the
 * registered Save command, through SaveAll, or through the callback handed to the lazily built
 * recent-folder and drive lists. It first checks Ta.Instance.IsActivated and that the workspace
 * holds assets, may show a navigation warning, and then gathers either every asset or the current
 * selection. After the write it records the folder among the recent folders, persists user
 * settings and tells the workspace view model that the file was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.Models;
using GalteZo.UserSettings;
using LorroZo.FileHandling;
using LorroZo.FileHandling.GPX;
using LorroZo.FileHandling.Lowrance;
using LorroZo.FileHandling.TextFileImporters;
using LorroZo.Models.GoogleEarth;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets.Routes;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using VMCommanding;
using GalteZo.GeoPlotter;

namespace GalteZo.ViewModels
{
    public class ExportAssetsViewModel : ObservableObject
    {
        /// <summary>
        /// True whenever Ta.Instance.IsActivated is false. The constructor raises this property's
        /// change notice on any property change of that instance.
        /// </summary>
        public bool IsTrial
        {
            get { return !Ta.Instance.IsActivated; }
        }

        private RecentFileListViewModel _recentFolderList;
        private AvailableDiskDrivesViewModel _driveList;
        public CommandSink CommandSink { get; }

        public ExportAssetsViewModel()
        {
            CommandSink = new CommandSink();
            // Save runs with its default arguments, so the command exports every asset and does
            // not force a starting folder.
            CommandSink.RegisterCommand(ApplicationCommands.Save, p => CanSave(), p => Save());
            Ta.Instance.PropertyChanged += (sender, args) => NotifyPropertyChanged(nameof(IsTrial));
        }

        /// <summary>
        /// The result depends only on activation and the workspace: false unless
        /// Ta.Instance.IsActivated, otherwise true if any waypoint, route or trail exists.
        /// </summary>
        private bool CanSave(EExportType exportType = EExportType.All)
        {
            if (!Ta.Instance.IsActivated)
                return false;

            var res = WorkspaceModel.Instance.Waypoints.Assets.Any() || WorkspaceModel.Instance.Routes.Assets.Any() ||
                      WorkspaceModel.Instance.Trails.Assets.Any();
            return res;
        }

        public void SaveAll(string initialDirectory)
        {
            Save(initialDirectory: initialDirectory);
        }

        /// <summary>
        /// Returns true only after the export branch finishes and the recent lists and settings are
        /// updated. Returns false when saving is not allowed, when either dialog is cancelled, or
        /// when the export throws.
        /// </summary>
        public bool Save(string initialDirectory = null, EExportType exportType = EExportType.All)
        {
            if (!CanSave(exportType))
                return false;

            // Display navigation export warning that data come from other sources.
            if (UserSettingsSerializer.ShowNavigationExportWarning)
            {
                var warningWindowViewModel = new WarningWindowViewModel {DoNotShowAgain = false};
                var dialogResult = new NavigationWarningWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    DataContext = warningWindowViewModel
                }.ShowDialog();
                // Cancelling the warning stops the export. The "do not show again" choice is
                // stored only when the user continues.
                if (dialogResult == false)
                    return false;
                UserSettingsSerializer.ShowNavigationExportWarning = !warningWindowViewModel.DoNotShowAgain;
            }

            // FilterIndex is one-based and is restored from settings. The three USR entries share
            // one extension, so only the index tells the USR version apart later.
            var dlg = new SaveFileDialog
                          {
                              Title = "Choose file name and export type",
                              Filter =
                                  "Lowrance USR v4 (*.usr)|*.usr|Lowrance USR v5 (*.usr)|*.usr|Lowrance USR v6 (*.usr)|*.usr|GPs eXchange (*.gpx)|*.gpx|Comma Separated Values (*.csv)|*.csv|Google Earth KMZ File (*.kmz)|*.kmz",
                              FilterIndex = UserSettingsSerializer.ExportFileTypeFilterIndex,
                          };
            // An explicit folder takes priority. Otherwise the dialog opens in the folder of the
            // last used file, if that file still exists. The file name is prefilled from that file
            // in both cases.
            if (initialDirectory != null)
                dlg.InitialDirectory = initialDirectory;
            else if (WorkspaceViewModel.Instance.LastUsedFile != null &&
                     System.IO.File.Exists(WorkspaceViewModel.Instance.LastUsedFile))
            {
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(WorkspaceViewModel.Instance.LastUsedFile);
            }

            if (WorkspaceViewModel.Instance.LastUsedFile != null &&
                System.IO.File.Exists(WorkspaceViewModel.Instance.LastUsedFile))
            {
                dlg.FileName = System.IO.Path.GetFileName(WorkspaceViewModel.Instance.LastUsedFile);
            }

            var result = dlg.ShowDialog();
            if (result == true)
            {
                // This is stored before the export runs, so the chosen type is remembered even if
                // writing fails.
                UserSettingsSerializer.ExportFileTypeFilterIndex = dlg.FilterIndex;
                try
                {
                    var selManager = MainDisplayViewModel.Instance.SelectionManager;

                    // With SelectedOnly, waypoints come from the selection minus any flagged
                    // IsRoutePointOnly. Trails and routes come from the selected view models of
                    // their type.
                    var waypoints = exportType == EExportType.All ? 
                        WorkspaceModel.Instance.Waypoints.Assets.Select(p => p as Waypoint).ToList() : 
                        selManager.SelectedAssets.Where(p => p is WaypointViewModel && !((WaypointViewModel) p).IsRoutePointOnly).Select(q => (q as WaypointViewModel).Model).ToList();
                    var trails = exportType == EExportType.All ? 
                        WorkspaceModel.Instance.Trails.Assets.Select(p => p as Trail).ToList() : 
                        selManager.SelectedAssets.Where(p => p is TrailViewModel ).Select(q => (q as TrailViewModel).Model).ToList();
                    var routes = exportType == EExportType.All ? 
                        WorkspaceModel.Instance.Routes.Assets.Select(p => p as Route).ToList() : 
                        selManager.SelectedAssets.Where(p => p is RouteViewModel).Select(q => (q as RouteViewModel).Model).ToList();
                    // Adds every waypoint of the selected routes that is not already listed. The
                    // Where is evaluated lazily while the list grows, so a point shared by two
                    // routes is added only once.
                    if(exportType == EExportType.SelectedOnly)
                        foreach(var routePoint in routes.SelectMany(route=>route.Waypoints.Where(routePoint=>!waypoints.Contains(routePoint))))                            
                            waypoints.Add(routePoint);

                    var extension = System.IO.Path.GetExtension(dlg.FileName);
                    if (extension != null)
                    {
                        // Combined list in trail, waypoint, route order. Only the CSV writer uses
                        // it.
                        var allAssets = new List<GPSAsset>(trails);
                        allAssets.AddRange(waypoints);
                        allAssets.AddRange(routes);

                        switch (extension.ToLower())
                        {
                            case ".usr":
                                // Maps the filter index to a USR version: 1 gives 4, 2 gives 5,
                                // and any other index, for example 3, gives 6. The sequence number
                                // is passed as a delegate rather than as a value.
                                var version = dlg.FilterIndex == 1 ? (short)4 : (dlg.FilterIndex == 2 ? (short)5 : (short)6);
                                LowranceUsr4Exporter importer = new LowranceUsr4Exporter(trails, waypoints, routes, version, MACAddress.Instance.PCUnitNumber, () => UserSettingsSerializer.SequenceNumber);
                                importer.WriteFile(dlg.FileName);
                                break;
                            case ".gpx":
                                GpxExporter.WriteFile(dlg.FileName, waypoints: waypoints, routes: routes, trails: trails);
                                break;
                            case ".csv":
                                var csvExportOptions = new CsvExport_options { HasHeader = true, HasName = true, HasDataType = true, HasDescription = true, HasTime = true, HasDepth = true };
                                var writer = new CsvFileWriter(csvExportOptions, dlg.FileName);
                                writer.WriteAssets(allAssets);
                                break;
                            case ".kmz":
                                
                                var trailsWithColours = new List<Tuple<Trail, Color>>();
                                foreach (var trail in trails)
                                {
                                    // The colour comes from the workspace trail view model with
                                    // the same GUID. A trail without a matching view model is left
                                    // out of the KMZ.
                                    var trailViewModel = WorkspaceViewModel.Instance.TrailCollectionViewModel.Assets.FirstOrDefault(p=>p.Model.GUID == trail.GUID);
                                    if (trailViewModel!=null)
                                        trailsWithColours.Add(new Tuple<Trail, Color>(trail, trailViewModel.TrailColour));
                                }
                                var waypointsWithThumbnails = waypoints.Select(waypoint => new Tuple<Waypoint, BitmapSource>(waypoint, WaypointImageServer.ServeWaypointImage(waypoint.Colour, waypoint.Symbol).ImageLarge)).ToList();
                                // Route points also get thumbnails, appended after those of the
                                // standalone waypoints.
                                foreach (var route in routes)
                                    foreach(var waypoint in route.Waypoints)
                                        waypointsWithThumbnails.Add(new Tuple<Waypoint, BitmapSource>(waypoint, WaypointImageServer.ServeWaypointImage(waypoint.Colour, waypoint.Symbol).ImageLarge));
                                KmlWriter.WriteGoogleEarthFile(waypoints, trailsWithColours, routes, waypointsWithThumbnails,
                                    dlg.FileName);

                                break;
                        }
                    }
                    // After the write, the export folder is recorded and settings are saved before
                    // the workspace is told which file was written.
                    UpdateFileAndFolderLists(dlg.FileName, eFileType.WaypointsFile);
                    UserSettingsSerializer.Save();
                    WorkspaceViewModel.Instance.WorkspaceSaved(filename: dlg.FileName);
                    return true;
                }
                catch (Exception ex)
                {
                    // The failure is reported through ExceptionHandler, and the method then falls
                    // through to return false.
                    ExceptionHandler.HandleException(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Built on first access from the recent folders stored in settings, with SaveAll passed as
        /// the callback.
        /// </summary>
        public RecentFileListViewModel RecentFolderList =>_recentFolderList ?? (
            _recentFolderList = new RecentFileListViewModel(Properties.Resources.LoadWindow_recent_folders,
                                                                                UserSettingsSerializer.RecentFolders,
                                                                                SaveAll));

        public enum EExportType { All, SelectedOnly}

        /// <summary>
        /// Built on first access, with SaveAll passed to its constructor.
        /// </summary>
        public AvailableDiskDrivesViewModel DriveList =>_driveList ?? ( 
            _driveList = new AvailableDiskDrivesViewModel(SaveAll));

        /// <summary>
        /// Adds the export folder to the recent list and copies that list back to settings. It then
        /// refreshes the import view model's recent folder list from settings so both lists match.
        /// </summary>
        private void UpdateFileAndFolderLists(string fullFilename, eFileType fileType)
        {
            RecentFolderList.add_file(System.IO.Path.GetDirectoryName(fullFilename), eFileType.Folder);
            UserSettingsSerializer.RecentFolders = RecentFolderList.FileList;

            WorkspaceViewModel.Instance.ImportAssetsViewModel.RecentFolderList.RefreshFileList(UserSettingsSerializer.RecentFolders);
        }
    }
}
