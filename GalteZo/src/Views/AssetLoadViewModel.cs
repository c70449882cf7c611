/*
 * Loads GPS and sonar files into the session. Files chosen in a multi-select open dialog, from a
 * recent-log entry or through the drive selector all reach the IEnumerable overload of BrowseFile,
 * which picks an importer by lowercased extension. GPX, CSV, Lowrance USR and KML files are read
 * at once and passed to ShowImportedAssets, which may ask before replacing loaded assets, then
 * records the file in the recent lists and imports the assets. Sonar formats go to
 * StartSonarLogImport, which fills an ImportState and runs its LoadTrack on a background task,
 * with CompleteImport continued on the UI context. ReplaceAddAssets is persisted in
 * DisplaySettings and decides whether imports replace or extend the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using LorroZo.Core;
using LorroZo.FileHandling.GPXImport;
using LorroZo.FileHandling.GoogleEarth;
using LorroZo.FileHandling.Lowrance;
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.Sonar;
using LorroZo.FileHandling.Utils;
using LorroZo.Models;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPX;
using LorroZo.Models.ShipTrack;
using LorroZo.Models.Sonar;
using LorroZo.Models.TextFileImporters;
using LorroZo.Utils;
using GalteZo;

namespace Views
{
    public sealed partial class AssetLoadViewModel : ILoadableViewModel
    {
        #region Member Variables

        private readonly ViewContext m_ViewContext;
        private DriveSelector m_DriveList;
        private RecentItemList m_RecentFolderList;
        private RecentItemList m_RecentSonarLogList;

        private readonly AppViewModels m_Lorrozo1ViewModel;

        /// <summary>
        /// The starting mode is read from persisted settings, and the ReplaceAddAssets setter
        /// writes every change back.
        /// </summary>
        private AddAssetsMode m_ReplaceAddAssets = DisplaySettings.GetReplaceAddAssets()
            ? AddAssetsMode.Replace
            : AddAssetsMode.Add;

        /// <summary>
        /// Becomes LastLoadedFile after each import: the single imported file name, or a multi-file
        /// placeholder once several files have added to the session.
        /// </summary>
        private string m_SaveToFilename = string.Empty;
        private ImportOptions m_SonarLogFileImportOptions;

        #endregion

        #region Constructors

        public AssetLoadViewModel(AppViewModels lorrozo1ViewModel)
        {
            m_Lorrozo1ViewModel = lorrozo1ViewModel;
        }

        #endregion

        #region Public Properties

        public AddAssetsMode ReplaceAddAssets
        {
            get => m_ReplaceAddAssets;
            set
            {
                m_ReplaceAddAssets = value;
                // Persisted as a bool that is true only for Replace.
                DisplaySettings.SetReplaceAddAssets(value == AddAssetsMode.Replace);
            }
        }

        /// <summary>
        /// Each get builds a new command, which ignores its parameter and opens the dialog with no
        /// initial directory.
        /// </summary>
        public DelegateCommand BrowseFileCommand => new DelegateCommand(BrowseFile);

        /// <summary>
        /// Built on first access from the persisted list; picking an entry opens the file dialog in
        /// that folder through the string overload of BrowseFile.
        /// </summary>
        public RecentItemList RecentFolderList => m_RecentFolderList ??
                                                  (m_RecentFolderList = new RecentItemList(
                                                      MenuText.RecentFolders(),
                                                      DisplaySettings.GetRecentFolderList(),
                                                      BrowseFile));

        /// <summary>
        /// Built on first access like the folder list, but picking an entry loads that file
        /// directly through RecentFilenameSelected.
        /// </summary>
        public RecentItemList RecentSonarLogList => m_RecentSonarLogList ??
                                                    (m_RecentSonarLogList = new RecentItemList(
                                                        MenuText.RecentSonarLogs(),
                                                        DisplaySettings.GetRecentSonarLogList(),
                                                        RecentFilenameSelected));

        public DriveSelector DriveList => m_DriveList ?? (m_DriveList = new DriveSelector(BrowseFile));

        #endregion

        #region Private Methods

        /// <summary>
        /// Records a loaded file: adds it to the recent logs and its directory as a Folder entry,
        /// persists both lists, then pushes the persisted folder list to the export view model's
        /// own recent list.
        /// </summary>
        private void BrowseFile(
            string fileName,
            GalteZo.UserSettings.eFileType fileType,
            List<GPSAsset> assets)
        {
            RecentSonarLogList.AddFileToList(fileName, fileType, assets);
            RecentFolderList.AddFileToList(Path.GetDirectoryName(fileName),
                GalteZo.UserSettings.eFileType.Folder, null);

            DisplaySettings.SetRecentSonarLogList(RecentSonarLogList.FileList);
            DisplaySettings.SetRecentFolderList(RecentFolderList.FileList);
            AppViewModels.AssetSessionStatics.ExportAssetsViewModel.RecentFolderList
                .AddFileToList(DisplaySettings.GetRecentFolderList());
        }

        private void BrowseFile(string currentDirectory)
        {
            var useFile = true;
            var dlg = new OpenFileDialog {Multiselect = true};
            // An empty string leaves the dialog's default start folder.
            if (currentDirectory != string.Empty) dlg.InitialDirectory = currentDirectory;
            dlg.Filter = Strings.SystemFilter;
            dlg.FilterIndex = DisplaySettings.GetSelectedFilterIndex();

            // ShowDialog returns bool?, so comparing with true treats both cancel (false) and null
            // as no selection.
            if (dlg.ShowDialog(Application.Current.MainWindow) == useFile)
            {
                // The filter index is saved only when the user confirms the dialog.
                DisplaySettings.SetSelectedFilterIndex(dlg.FilterIndex);
                BrowseFile((IEnumerable<string>) dlg.FileNames);
            }
        }

        private void ShowImportedAssets(string fileName, List<GPSAsset> gpsAssets, bool append)
        {
            // A null or empty result, such as a cancelled CSV dialog, changes nothing: no prompt,
            // recent entry or status update.
            if (gpsAssets != null && gpsAssets.Count() > 0)
            {
                // Confirmation is only needed when replacing and the session already holds assets.
                if (ReplaceAddAssets == AddAssetsMode.Replace &&
                    AppViewModels.AssetSessionStatics.HasLoadedAssets())
                {
                    var warningDlg =
                        new CloseConfirmationModel
                        {
                            WindowTitle = Strings.ImportControlWindowTitle,
                            WarningMessage = Strings.ImportOptionsWarning,
                            ProceedButtonText = Strings.ImportButtonReplaceAssets
                        };

                    var dlgResult = new HelpWindow
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow,
                        DataContext = warningDlg
                    }.ShowDialog();

                    // Stops the import if the dialog is declined, or if the user chose to save
                    // first and the save-as does not succeed.
                    if (dlgResult == false || (warningDlg.ShowSaveWindowOnClose &&
                                               !AppViewModels.AssetSessionStatics.ExportAssetsViewModel.SaveAsTab()))
                        return;
                }

                // Trace: with an empty name, a.gpx sets "a.gpx"; a second file in the same batch
                // arrives with append true and sets the placeholder. In Replace mode with append
                // false the name resets to the new file.
                if (string.IsNullOrEmpty(m_SaveToFilename) || (ReplaceAddAssets == AddAssetsMode.Replace && !append))
                    m_SaveToFilename = fileName;
                else if (append || ReplaceAddAssets == AddAssetsMode.Add && !string.IsNullOrEmpty(m_SaveToFilename))
                    m_SaveToFilename = Strings.MultifileHandlingPlaceHolder;

                BrowseFile(fileName, UserSettings.eFileType.WaypointsFile, gpsAssets);

                // Only the first file of a batch can replace; later files in the batch append, so
                // a multi-select keeps all of its own files.
                AppViewModels.AssetSessionStatics.ImportAssets(gpsAssets,
                    ReplaceAddAssets == AddAssetsMode.Replace && !append);

                // The status shows three counts: assets that are any kind of waypoint, assets from
                // waypoint files, and ship-track CSV assets.
                MouseTracker.StatusBarStatics.StatusText = string.Format(Strings.AssetsLoadedStatusFormat,
                    gpsAssets.Count(g => IGPSAsset_ImportExtensions.IsAnyWaypoint(g)),
                    gpsAssets.Count(x => x.AssetsType == UserSettings.eFileType.WaypointsFile),
                    gpsAssets.Count(x => x.AssetsType == UserSettings.eFileType.ShiptrackCSV));

                (Application.Current.MainWindow as MainWindow2)?.SetApplicationMenuOpen(false);

                // Fits the map to the content just loaded.
                MapViewModel.Instance.VisualProvider.FitWindow.Execute(this);
                AppViewModels.AssetSessionStatics.LastLoadedFile = m_SaveToFilename;
            }
        }

        /// <summary>
        /// Applies the same drive-check state to both the drive selector and the recent sonar log
        /// list.
        /// </summary>
        private void DriveList_DriveChange(bool checkedState)
        {
            DriveList.SetDriveList(checkedState);
            RecentSonarLogList.SetDriveList(checkedState);
        }

        private void RecentFilenameSelected(string fileName)
        {
            BrowseFile(new List<string> {fileName});
        }

        /// <summary>
        /// Returns the drive selector's result for the path root; true makes StartSonarLogImport
        /// prompt for a remapped path.
        /// </summary>
        private bool IsValidMappedDrive(string fileName)
        {
            return DriveList.SetDriveList(Path.GetPathRoot(fileName));
        }

        /// <summary>
        /// wasAnyFileLoaded is passed to ShowImportedAssets as its append flag, so only the first
        /// imported file of a batch is treated as a fresh load.
        /// </summary>
        private void BrowseFile(IEnumerable<string> fileNames)
        {
            try
            {
                if (fileNames == null)
                    return;

                var wasSonarLoaded = false;
                var wasAnyFileLoaded = false;
                foreach (var fileName in fileNames)
                {
                    // An empty name, or a name without an extension, ends the whole batch rather
                    // than skipping that entry.
                    if (string.IsNullOrEmpty(fileName)) return;
                    var extension = string.Empty;
                    extension = Path.GetExtension(fileName);
                    if (string.IsNullOrEmpty(extension)) return;
                    // The switch compares the lowercased extension against the constants and the
                    // ".gdb" literal.
                    var lower = extension.ToLower();
                    switch (lower)
                    {
                        case MarkupPointsReader.FileExtension:
                        case PointZeroFile.FileExtension:
                        case ".gdb":
                        case NativeLogFile.FileExtension:
                            // Only the first sonar-type file in a batch is imported; later ones
                            // are skipped but still count as loaded.
                            if (!wasSonarLoaded) StartSonarLogImport(fileName);
                            wasSonarLoaded = true;
                            wasAnyFileLoaded = true;
                            break;
                        case GpxFile.FileExtension:
                            ShowImportedAssets(fileName, GPXImporter.ReadFile(fileName), wasAnyFileLoaded);
                            wasAnyFileLoaded = true;
                            break;
                        case CsvFileImporter.CSVExtension:
                            ShowImportedAssets(fileName, HandleShiptrackCSVFile(fileName), wasAnyFileLoaded);
                            wasAnyFileLoaded = true;
                            break;
                        case LowranceUsrFile.UsrExtension:
                            var lowranceUsrFile = LowranceUsrImporter.ImportUsrFile(fileName);
                            // A null import skips the file and leaves wasAnyFileLoaded unchanged.
                            if (lowranceUsrFile == null) break;
                            ShowImportedAssets(fileName, lowranceUsrFile.AllAssets(), wasAnyFileLoaded);
                            // The session keeps one USR file object: it is set when none is stored
                            // or in Replace mode, so in Add mode the first one stays.
                            if (AppViewModels.AssetSessionStatics.LowranceUsrFile == null ||
                                ReplaceAddAssets == AddAssetsMode.Replace)
                                AppViewModels.AssetSessionStatics.LowranceUsrFile = lowranceUsrFile;
                            wasAnyFileLoaded = true;
                            break;
                        case KmlReader.KmlFileExtension:
                            ShowImportedAssets(fileName, KmlReader.ImportAssetsFromKMLFile(fileName), wasAnyFileLoaded);
                            wasAnyFileLoaded = true;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the remaining files and is reported instead of rethrown.
                ErrorReporter.DumpException(e);
            }
        }

        /// <summary>
        /// Shows the CSV import dialog with the persisted ship-track format. On confirm, the file
        /// is read with the format fetched from settings again after the dialog closes; otherwise
        /// null is returned.
        /// </summary>
        private List<GPSAsset> HandleShiptrackCSVFile(string fileName)
        {
            var dlgResult = true;
            var csvFileImportViewModel = new CsvImportModel(fileName, DisplaySettings.GetShipTrackCsvFormat());
            var dlgResult2 = new CsvImportDialog
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = csvFileImportViewModel
            }.ShowDialog();
            if (dlgResult2 == dlgResult)
                return new CsvFileImporter(DisplaySettings.GetShipTrackCsvFormat()).ImportAssetsFromFile(fileName, int.MaxValue);
            return null;
        }

        /// <summary>
        /// Copies the task name to the status text and the percent, truncated to int, to the
        /// progress value.
        /// </summary>
        private void ShowFileProgress(file_progress progress)
        {
            MouseTracker.StatusBarStatics.StatusText = progress.task_name;
            MouseTracker.StatusBarStatics.FileLoadProgressTaskPercent = (int) progress.task_percent;
        }

        /// <summary>
        /// Counts how often each byte value occurs in the port-track ping data of an indexed log
        /// and writes one "value&lt;TAB&gt;count" line per byte to the file name plus ".cou".
        /// </summary>
        private void ShowByteFrequency(string fileName)
        {
            var sonarTrack = native_sonar_log_importer.ImportIndexedLogfile(fileName, new sonar_log_import_options())
                .TrackChannels[eSonarChannel.PortTrack];
            var indexedFile = new IndexDBImageReader(fileName);
            var dict = new Dictionary<byte, int>();


            // Seeding all 256 keys means every byte value is written, zeros included, and the
            // increment below always finds its key.
            for (var j = 0; j <= byte.MaxValue; j++) dict[(byte) j] = 0;

            foreach (var sonarFileIndexEntry in sonarTrack.SonarFileIndexEntries)
            {
                var segmentPings = indexedFile.read_bytes_for_segment(sonarFileIndexEntry);
                // Only the first PingCount * PingLength bytes read for each segment are counted.
                for (var j = 0; j < sonarFileIndexEntry.PingCount * sonarFileIndexEntry.PingLength; j++)
                    dict[segmentPings[j]]++;
            }

            using (var sw = new StreamWriter(fileName + ".cou"))
            {
                foreach (var kv in dict) sw.WriteLine($"{kv.Key}\t{kv.Value}");
            }
        }

        public void StartSonarLogImport(string fileName)
        {
            var state = new ImportState {sourcePath = fileName, owner = this};

            // If the user cancels the remap prompt, the path comes back empty and the check below
            // ends the import.
            if (IsValidMappedDrive(state.sourcePath))
                state.sourcePath = RemapNetworkDrive(state.sourcePath);

            if (string.IsNullOrEmpty(state.sourcePath))
                return;

            // A native log keeps its own path as output; any other source gets the native
            // extension appended, so "x.abc" is written to "x.abc" plus that extension.
            if (Path.GetExtension(state.sourcePath).ToLower() == NativeLogFile.FileExtension)
                state.outputPath = state.sourcePath;
            else
                state.outputPath = state.sourcePath + NativeLogFile.FileExtension;

            state.track = null;

            // The progress bar, drive checks and application menu are set before the background
            // work starts.
            MouseTracker.StatusBarStatics.ShowProgress = true;
            DriveList_DriveChange(false);
            (Application.Current.MainWindow as MainWindow2)?.SetApplicationMenuOpen(false);

            // LoadTrack runs on a pool thread; CompleteImport runs on the synchronization context
            // captured here, so this method must be called from the UI thread.
            Task.Factory.StartNew(state.LoadTrack)
                .ContinueWith(state.CompleteImport, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Shows a rename dialog for the path and returns its new full file name on confirm, or an
        /// empty string otherwise.
        /// </summary>
        private string RemapNetworkDrive(string fileName)
        {
            var useFile = true;
            var dlg = new RenameModel(fileName);
            var drResult = new SettingsWindow()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = dlg
            }.ShowDialog();


            if (drResult == useFile) return dlg.NewFullFilename;
            return string.Empty;
        }

        #endregion

        #region Public Properties

        public ImportOptions SonarLogFileImportOptions
        {
            get => m_SonarLogFileImportOptions;
            private set => m_SonarLogFileImportOptions = value;
        }

        #endregion

        #region Action Methods

        #region Command Functions

        /// <summary>
        /// Command target; the parameter is ignored and the dialog opens with no initial directory.
        /// </summary>
        private void BrowseFile(object parm)
        {
            BrowseFile(string.Empty);
        }

        #endregion Command Functions

        #endregion //Action Methods

        private sealed partial class ImportState
        {
            /// <summary>
            /// Where the imported log is written; the same as sourcePath for a native log.
            /// </summary>
            public string outputPath;
            public string sourcePath;
            /// <summary>
            /// Set to the view model that started the import.
            /// </summary>
            public AssetLoadViewModel owner;
            /// <summary>
            /// Set to null in StartSonarLogImport before the background load starts.
            /// </summary>
            public Track track;
        }

        /// <summary>
        /// Persisted through DisplaySettings as a bool, not as these numbers.
        /// </summary>
        public enum AddAssetsMode
        {
            Add = 0,
            Replace = 1
        }
    }
}
