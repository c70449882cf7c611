/*
 * Imports GPS assets and sonar logs chosen by file dialog, recent-file list or drive list, and
 * hands them to the workspace. Asset files (.gpx, .csv, .usr, .kml, .kmz) are parsed on the
 * calling thread and passed through AddLoadedAssets, which either replaces or adds to the
 * workspace assets and updates the shared recent-file lists. Sonar logs go through
 * ImportSonarLogFile, which builds an index file on a background task if none exists, reads the
 * indexed log, and then creates the sonar viewer on the UI thread. The add/replace choice and the
 * dialog filter index are read from and written back to user settings.
 */
using BruTile.Predefined;
using Microsoft.Win32;
using LorroZo.FileHandling;
using LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth;
using LorroZo.FileHandling.GPX;
using LorroZo.FileHandling.Lowrance;
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.NativeImporters.PingConsumers;
using LorroZo.FileHandling.SonarDB;
using LorroZo.FileHandling.TextFileImporters;
using LorroZo.FileHandling.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.Sonar;
using GalteZo.Controls;
using GalteZo.DirectX10;
using GalteZo.SonarViewer;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalteZo.Core;
using GalteZo.Properties;

namespace GalteZo.ViewModels
{
    public class ImportAssetsViewModel : ObservableObject
    {
        /// <summary>
        /// Chooses whether a load clears the workspace assets first (Replace) or merges into them
        /// (Add).
        /// </summary>
        public enum EReplaceAddAssets
        {
            Add,
            Replace
        }

        private readonly WorkspaceViewModel _workspaceViewModel;
        private readonly iTuner.UsbManager _usbManager;
        private RecentFileListViewModel _recentFolderList;
        private RecentFileListViewModel _recentSonarLogList;
        private AvailableDiskDrivesViewModel _driveList;
        /// <summary>
        /// To replace or add assets when loading a file
        /// </summary>
        public EReplaceAddAssets ReplaceAddAssets
        {
            get => _replaceAddAssets;
            // The choice is written straight to user settings, so the next session starts with the
            // same mode.
            set
            {
                _replaceAddAssets = value;
                UserSettingsSerializer.ReplaceExistingAssetsOnLoad = value == EReplaceAddAssets.Replace;
            }
        }

        /// <summary>
        /// Seeded from user settings when the object is created, so the setter above and the
        /// initial value stay in step.
        /// </summary>
        private EReplaceAddAssets _replaceAddAssets = UserSettingsSerializer.ReplaceExistingAssetsOnLoad 
            ? EReplaceAddAssets.Replace
            : EReplaceAddAssets.Add;
        /// <summary>
        /// Name shown as the workspace's last used file; it becomes "[Multiple Files]" once assets
        /// from more than one file are in the workspace.
        /// </summary>
        private string _lastLoadedFile = string.Empty;

        public ImportAssetsViewModel(WorkspaceViewModel workspaceViewModel)
        {
            _workspaceViewModel = workspaceViewModel;
        }

        public DelegateCommand BrowseFileCommand => new(p => BrowseFile(string.Empty));

        /// <summary>
        /// The list view models are created lazily on first access; picking a recent folder opens
        /// the browse dialog there, while picking a recent file loads it directly.
        /// </summary>
        public RecentFileListViewModel RecentFolderList => _recentFolderList ??= new RecentFileListViewModel(Resources.LoadWindow_recent_folders, UserSettingsSerializer.RecentFolders, BrowseFile);

        public RecentFileListViewModel RecentSonarLogList => _recentSonarLogList ??= new RecentFileListViewModel(Resources.LoadWindow_recent_files, UserSettingsSerializer.RecentSonarLogFiles, LoadFile);

        public AvailableDiskDrivesViewModel DriveList => _driveList ??= new AvailableDiskDrivesViewModel(BrowseFile);

        /// <summary>
        /// Records the file in the recent-log list and its folder in the recent-folder list, writes
        /// both lists back to user settings, then refreshes the export view's folder list so both
        /// views show the same folders.
        /// </summary>
        private void UpdateFileAndFolderLists(string fullFilename, eFileType fileType, List<GPSAsset> loadedAssets = null)
        {
            RecentSonarLogList.add_file(fullFilename, fileType, loadedAssets);
            RecentFolderList.add_file(Path.GetDirectoryName(fullFilename), eFileType.Folder);
            UserSettingsSerializer.RecentSonarLogFiles = RecentSonarLogList.FileList;
            UserSettingsSerializer.RecentFolders = RecentFolderList.FileList;            

            WorkspaceViewModel.Instance.ExportAssetsViewModel.RecentFolderList.RefreshFileList(UserSettingsSerializer.RecentFolders);
        }        

        private void BrowseFile(string initialDirectory)
        {
            var dia = new OpenFileDialog { Multiselect = true };
            // An empty string leaves the dialog on its own default folder.
            if (initialDirectory != string.Empty)
                dia.InitialDirectory = initialDirectory;

            dia.Filter = "All Supported Formats (*.usr;*.gpx;*.csv;*.kml;*.kmz;*.slg;*.sl2;*.sl3;*.dat)|*.usr;*.gpx;*.csv;*.slg;*.sl2;*.sl3;*.kml;*.kmz;*.dat|Lowrance USR Files (*.usr)|*.usr|Gps Exchange Files (*.gpx)|*.gpx|Comma Separated Value Files (*.csv)|*.csv|Google Earth Files (*.kml;*.kmz)|*.kml;*.kmz|Lowrance Sonar Log Files (*.slg;*.sl2;*.sl3)|*.slg;*.sl2;*.sl3|Humminbird Sonar Log Files (*.dat)|*.dat|All Files (*.*)|*.*";
            // The filter index is restored from settings and saved again only when the dialog is
            // accepted, so a cancelled dialog keeps the previous filter.
            dia.FilterIndex = UserSettingsSerializer.ImportFileTypeFilterIndex;
            if (dia.ShowDialog(Application.Current.MainWindow) == true)
            {
                UserSettingsSerializer.ImportFileTypeFilterIndex = dia.FilterIndex;
                LoadFile(dia.FileNames);
            }
        }

        /// <summary>
        /// multipleFiles is true for every file after the first in a batch; those files are always
        /// added, never replaced, so a multi-select in Replace mode replaces once and then
        /// accumulates.
        /// </summary>
        private void AddLoadedAssets(string fullFilename, List<GPSAsset> assets, bool multipleFiles)
        {
            // A null list (for example a cancelled CSV dialog) or an empty list returns without
            // touching recent lists or the status bar.
            if (assets == null || !assets.Any())
                return;

            if (ReplaceAddAssets == EReplaceAddAssets.Replace && WorkspaceViewModel.Instance.UnsavedChanges())
            {
                var confirmVm = new ConfirmApplicationCloseViewModel
                {
                    WindowTitle = "Confirm Replace Assets",
                    WarningMessage = "Warning: Changes to existing assets have not been saved, and import is set to replace assets.\n\nClick Continue to proceed with this import, Cancel to abort the import, or Save to save existing assets before continuing the import",
                    ProceedButtonText = " Continue Anyway "
                };
                var confirmWindow = new CloseApplicationWarningWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    DataContext = confirmVm
                };
                // A false result means Cancel, which aborts this file's import; Continue falls
                // through with no save.
                if (confirmWindow.ShowDialog() == false)
                    return;
                // Save was chosen; a failed or cancelled save also aborts the import, so unsaved
                // assets are not lost.
                if (confirmVm.ShowSaveWindowOnClose && !WorkspaceViewModel.Instance.ExportAssetsViewModel.Save(null, ExportAssetsViewModel.EExportType.All))
                    return;
            }

            // Example in Add mode: loading a.gpx into an empty workspace sets the name to "a.gpx";
            // loading b.gpx afterwards takes the else branch and sets "[Multiple Files]". In
            // Replace mode a single file always resets the name to its own.
            if (string.IsNullOrEmpty(_lastLoadedFile) || ReplaceAddAssets == EReplaceAddAssets.Replace && !multipleFiles)
            {
                _lastLoadedFile = fullFilename;
            }
            else if (multipleFiles || ReplaceAddAssets == EReplaceAddAssets.Add && !string.IsNullOrEmpty(_lastLoadedFile))
            {
                _lastLoadedFile = "[Multiple Files]";
            }

            UpdateFileAndFolderLists(fullFilename, eFileType.WaypointsFile, assets);
            // Replace only for the first file of a batch; the duplicate check is skipped when
            // replacing because the old assets are discarded.
            var replace = ReplaceAddAssets == EReplaceAddAssets.Replace && !multipleFiles;
            // Duplicates are counted against the assets already loaded, so before they are added.
            var duplicates = replace ? null : new DuplicateAssetsOnImportDialogViewModel(assets);
            WorkspaceViewModel.Instance.AddAssets(assets, replace);
            StatusBarViewModel.Instance.StatusText = $"Loaded {assets.Count(p => p is Waypoint)} waypoints, {assets.Count(p => p is Trail)} trails, {assets.Count(p => p is Route)} routes";
            (Application.Current.MainWindow as MainWindow)?.ToggleFileMenu(false);
            // The map is fitted to the workspace after every added file, so it ends up framing all
            // assets of the batch.
            MainDisplayViewModel.Instance.VisualProvider.FitWindow.Execute(this);
            WorkspaceViewModel.Instance.LastUsedFile = _lastLoadedFile;
            // The duplicate dialog opens only after the assets are added and the view is updated,
            // and only when duplicates were found.
            if (duplicates?.HasDuplicates == true)
                new DuplicateAssetsOnImportDialog
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    DataContext = duplicates
                }.ShowDialog();
        }

        /// <summary>
        /// Turns the drive and recent-log lists off while a sonar import runs in the background and
        /// back on when it ends.
        /// </summary>
        private void EnableRecentFilesAndFolders(bool enable)
        {
            DriveList.EnableDrives(enable);
            RecentSonarLogList.EnableFiles(enable);
        }

        private void LoadFile(string fullFilename)
        {
            LoadFile(new List<string>
            {
                fullFilename
            });
        }

        private bool FileIsOnRemovableDrive(string fullFilename)
        {
            return DriveList.IsRemovable(Path.GetPathRoot(fullFilename));
        }

        /// <summary>
        /// Dispatches each chosen file by extension; extensions not listed in the switch are
        /// ignored.
        /// </summary>
        private void LoadFile(IEnumerable<string> fullFilenames)
        {
            try
            {
                if (fullFilenames == null)
                    return;
                var sonarLoaded = false;
                var multipleFiles = false;
                foreach (var fullFilename in fullFilenames)
                {
                    // An empty name or a name without extension stops the whole batch, not just
                    // this file.
                    if (string.IsNullOrEmpty(fullFilename)) return;

                    var extension = string.Empty;
                    extension = Path.GetExtension(fullFilename);
                    if (string.IsNullOrEmpty(extension)) return;

                    switch (extension.ToLower())
                    {
                        case ".slg":
                        case ".sl3":
                        case ".sl2":
                        case ".idx":
                        case ".dat":
                            // Only the first sonar log of a batch is imported; later logs are
                            // skipped because only one sonar log is shown at a time.
                            if (!sonarLoaded)
                                ImportSonarLogFile(fullFilename);
                            sonarLoaded = true;
                            multipleFiles = true;
                            break;
                        case ".gpx":
                            AddLoadedAssets(fullFilename, GPXImporter.ReadFile(fullFilename), multipleFiles);
                            multipleFiles = true;
                            break;
                        case ".csv":
                            AddLoadedAssets(fullFilename, ImportCsvFile(fullFilename), multipleFiles);
                            multipleFiles = true;
                            break;
                        case ".usr":
                            var usrFile = LowranceUsrImporter.ImportUsrFile(fullFilename);                                
                            // A failed .usr import skips this file without marking the batch as
                            // having loaded one.
                            if (usrFile == null) continue;
                            
                            AddLoadedAssets(fullFilename, usrFile.AllAssets(), multipleFiles);

                            // The parsed .usr file object is kept when none is held yet or when
                            // Replace mode is on; in Add mode the first one stays.
                            if (WorkspaceViewModel.Instance.LowranceUsrFile == null || ReplaceAddAssets == EReplaceAddAssets.Replace)
                                WorkspaceViewModel.Instance.LowranceUsrFile = usrFile;
                            multipleFiles = true;
                            break;
                        case ".kml":
                        case ".kmz":
                            AddLoadedAssets(fullFilename, KmlReader.ImportAssetsFromKMLFile(fullFilename), multipleFiles);
                            multipleFiles = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Shows the CSV options dialog first; the importer then reads its options from user
        /// settings after the dialog closes, and a cancelled dialog returns null.
        /// </summary>
        private List<GPSAsset> ImportCsvFile(string fullFilename)
        {
            var csvOptionsViewModel = new CsvImportOptionsViewModel(fullFilename, UserSettingsSerializer.CsvImportOptions);
            var importOptions = new CsvImportOptionsWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = csvOptionsViewModel
            };
            if (importOptions.ShowDialog() == true)
                return new CsvFileImporter(UserSettingsSerializer.CsvImportOptions).ImportAssetsFromFile(fullFilename, int.MaxValue);
            return null;
        }

        /// <summary>
        /// Called from the background import task, so it only sets status-bar properties.
        /// </summary>
        private void ImportSonarLogProgressCallback(file_progress progress)
        {
            StatusBarViewModel.Instance.StatusText = progress.task_name;
            // The percentage is truncated to an int, e.g. 42.9 shows as 42.
            StatusBarViewModel.Instance.FileLoadProgressTaskPercent = (int)progress.task_percent;
        }

        private void GenerateSidescanHistogram(string fullFilename)
        {
        }
        
        /// <summary>
        /// Must be called on the UI thread: the continuation is scheduled on the current
        /// synchronization context, and it is the only place the UI is re-enabled.
        /// </summary>
        public void ImportSonarLogFile(string fullFilename)
        {
            if (FileIsOnRemovableDrive(fullFilename))
            {
                // Logs on removable drives are offered for copy to a local drive; cancelling the
                // copy returns an empty name and ends the import here.
                fullFilename = CopySonarLogFileToLocalDrive(fullFilename);
            }
            if (string.IsNullOrEmpty(fullFilename))
                return;

            string idxFilename;
            // Accepts either the index file itself or a log; for a log the index sits next to it,
            // e.g. "trip.sl2" uses "trip.sl2.idx".
            if (Path.GetExtension(fullFilename).ToLower() == ".idx")
            {
                idxFilename = fullFilename;
            }
            else
            {
                idxFilename = fullFilename + ".idx";
            }

            // Assigned inside the background task and read by the continuation after the task
            // finishes.
            SonarLog sonarLog = null;
            StatusBarViewModel.Instance.ShowProgress = true;
            EnableRecentFilesAndFolders(false);            
            
            (Application.Current.MainWindow as MainWindow)?.ToggleFileMenu(false);

            Task.Factory.StartNew(() =>
            {
                // The index is built only when it is missing and the log exists; an existing index
                // is reused as is.
                if (!File.Exists(idxFilename) && File.Exists(fullFilename))
                {                    
                    // The first pass reads only the track points (with progress), for the track
                    // start time and the list of channel files; the index writer reads the sonar.
                    var channels = NativeSonarLogImporter.ImportSonarLogFile(fullFilename, SonarLogFileImportOptions.Model,
                        true, false, ImportSonarLogProgressCallback);
                    // Takes the largest final track-point offset across channels that have track
                    // points; the appended 0 keeps Max valid when none do. Example: channels
                    // ending at 1200 ms and 3400 ms give 3400; no track points give 0.
                    var trackstart = channels.Where(channel => channel.Value.TrackPointImporter?.TrackPoints?.Any() == true).Select(channel => channel.Value.TrackPointImporter.TrackPoints[channel.Value.TrackPointImporter.TrackPoints.Count - 1].TimeOffsetMs).Concat(new[] { 0 }).Max();
                    var trackStartTime = NativeSonarLogImporter.StartTimeForSonarLog(fullFilename, trackstart);                    
                    
                    // A fresh progress object relabels the status bar before the index writer
                    // runs, since that step reports no progress of its own.
                    var progress = new file_progress();
                    progress.task_name = "Writing Index File";
                    ImportSonarLogProgressCallback(progress);

                    SonarLogIndexImporter.ImportSonarLogToSonarDb(fullFilename,
                        channels.Values.Select(channel => new TrackChannelInfo { Filename = channel.Filename, SonarChannelIdentifier = channel.SonarChannel, Frequency = channel.Frequency }),
                        SonarLogFileImportOptions.Model, trackStartTime);
                }

                // No index even after the import step (e.g. the log is gone) fails the load.
                if (!File.Exists(idxFilename))
                    throw new FileNotFoundException("No sonar index was produced.", idxFilename);
                sonarLog = IndexedDBSonarLogReader.ImportIndexedLogfile(idxFilename, SonarLogFileImportOptions.UseHeadings);

                sonar_image_reader_manager.clear_image_readers();
            }).ContinueWith(p =>
            {
                StatusBarViewModel.Instance.ShowProgress = false;
                // A faulted task wraps the thrown exception, so the inner exception's message is
                // the one shown.
                if (p.IsFaulted)
                {
                    Window errorWindow = new ErrorWindow();
                    errorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    errorWindow.Owner = Application.Current.MainWindow;
                    errorWindow.DataContext = "The file could not be loaded.\nError: " + p.Exception?.InnerException?.Message;
                    errorWindow.ShowDialog();
                }
                else
                {
                    // On success the workspace's settings for the current log are saved and
                    // graphics resources freed before the new sonar viewer replaces the old one.
                    WorkspaceViewModel.Instance.SaveSonarLogfileSettings();
                    DXAssetManager.Instance.free_dx_assets();
                    MainDisplayViewModel.Instance.SonarViewerViewModel = new SonarViewerViewModel(sonarLog);
                    // Uses the possibly copied local filename, so recent lists point at the local
                    // copy.
                    UpdateFileAndFolderLists(fullFilename, eFileType.SonarLog);
                    MainDisplayViewModel.Instance.ShowBoatPosition(false);
                    MainDisplayViewModel.Instance.ShowSonar = true;
                    StatusBarViewModel.Instance.StatusText = "Sonar log file " + Path.GetFileName(fullFilename) + " loaded";
                    // A trail is added only when the primary log has at least two track points,
                    // since one point cannot form a line.
                    if (sonarLog?.PrimarySonarLog?.TrackPoints.Count > 1)
                        new AddAssetsModelCommand(new List<GPSAsset>
                        {
                            new Trail(Path.GetFileName(fullFilename), sonarLog.PrimarySonarLog.TrackPoints, DateTimeOffset.Now) {Visible = true}
                        }).Execute();
                    MainDisplayViewModel.Instance.VisualProvider.FitWindow.Execute(this);
                    (Application.Current.MainWindow as MainWindow).AddSonarView();
                }
                // Runs on both success and failure so the drive and file lists never stay
                // disabled.
                EnableRecentFilesAndFolders(true);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Returns the copied file's new path, or an empty string when the copy dialog is
        /// cancelled.
        /// </summary>
        private string CopySonarLogFileToLocalDrive(string fullFilename)
        {
            var vm = new CopySonarLogFileToLocalDriveViewModel(fullFilename);
            var importOptions = new CopySonarLogToLocalDrive
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = vm
            };
            if (importOptions.ShowDialog() == true)
                return vm.NewFullFilename;
            return string.Empty;
        }

        #region SonarLog Import Window

        /// <summary>
        /// One shared options instance; its Model and UseHeadings values are read when each sonar
        /// log is imported.
        /// </summary>
        public SonarLogFileImportOptionsViewModel SonarLogFileImportOptions { get; private set; } = new SonarLogFileImportOptionsViewModel();

        #endregion
    }
}
