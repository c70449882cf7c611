/*
 * Exposes the application's user settings for binding and keeps a list of map sources in step with
 * the global map source manager, plus a second view model that lists the machine's disk drives.
 * The settings view model is a lazily created single instance whose constructor copies each
 * persisted value from UserSettingsSerializer or LanguageSelection into a field. Most setters then
 * write the new value back to the store and raise change notification. The route, trail and
 * waypoint visibility flags are the exception: they only live in memory. Choosing a map source
 * pushes it to the manager as the default. The drive list is rebuilt whenever the USB manager
 * reports a state change, and picking a drive passes its path to a callback given at construction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DotSpatial.Projections;
using LorroZo.Core.Geo.Display;
using GalteZo.Commands;
using GalteZo.Controls;
using GalteZo.Controls.MapSourceConfiguration;
using GalteZo.Core;
using GalteZo.MapTiles;
using GalteZo.UserSettings;

namespace GalteZo.ViewModels
{
    public class ApplicationSettingsViewModel : ObservableObject
    {
        private eGPSDisplaySetting _gpsDisplaySetting;
        private eSpeedUnitsSetting _speedDisplaySetting;
        private eDepthUnitsSetting _depthDisplaySetting;
        private eLanguage _languageSetting;
        private bool _showHiddenAssets;
        private eDistanceUnitsSetting _distanceUnitsSetting;
        private bool _useHardwareGraphics;
        private bool _showMapViewToolTips;
        private bool _useWaypointClustering;
        /// <summary>
        /// These three visibility flags start true on every run and are never read from or written
        /// to UserSettingsSerializer, unlike the settings below.
        /// </summary>
        private bool _showRoutes = true;
        private bool _showTrails = true;
        private bool _showWaypoints = true;
        private ObservableNotifiableCollection<MapSourceViewModel> _mapSources;
        private MapSourceViewModel _selectedMapSource;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get one. The map source list
        /// is built first; each other field is then seeded from the stored settings, without going
        /// through the setters, so loading raises no notifications and writes nothing back.
        /// </summary>
        ApplicationSettingsViewModel()
        {
            UpdateMapSourcesList();
            _gpsDisplaySetting = UserSettingsSerializer.GPSDisplaySetting;
            _speedDisplaySetting = UserSettingsSerializer.SpeedDisplaySetting;
            _depthDisplaySetting = UserSettingsSerializer.DepthDisplaySetting;
            _languageSetting = LanguageSelection.SelectedLanguage;
            _showHiddenAssets = UserSettingsSerializer.ShowHiddenAssets;
            _distanceUnitsSetting = UserSettingsSerializer.DistanceUnitsSetting;
            _useHardwareGraphics = UserSettingsSerializer.UseHardwareGraphics;
            _useWaypointClustering = UserSettingsSerializer.UseWaypointClustering;
            _showMapViewToolTips = UserSettingsSerializer.ShowMapViewToolTips;
        }

        private static ApplicationSettingsViewModel _instance;
        /// <summary>
        /// Created on first access, so the fields hold whatever the stored settings were at that
        /// moment; later changes made directly to UserSettingsSerializer are not reflected here.
        /// </summary>
        public static ApplicationSettingsViewModel Instance => _instance ?? (_instance = new ApplicationSettingsViewModel());

        public bool ShowRoutes
        {
            get => _showRoutes;
            set
            {
                _showRoutes = value;
                NotifyPropertyChanged("ShowRoutes");
            }
        }

        public bool ShowTrails
        {
            get => _showTrails;
            set
            {
                _showTrails = value;
                NotifyPropertyChanged("ShowTrails");
            }
        }

        public bool ShowWaypoints
        {
            get => _showWaypoints;
            set
            {
                _showWaypoints = value;
                NotifyPropertyChanged("ShowWaypoints");
            }
        }

        public eGPSDisplaySetting GPSDisplaySetting
        {
            get { return _gpsDisplaySetting; }
            set
            {
                _gpsDisplaySetting = value;
                // Writes through to the persisted store before notifying, so a handler reacting to
                // the change already sees the saved value; the same pattern holds for the speed,
                // depth, hidden-asset, distance, tooltip and clustering setters.
                UserSettingsSerializer.GPSDisplaySetting = value;
                NotifyPropertyChanged("GPSDisplaySetting");
            }
        }

        public eSpeedUnitsSetting SpeedDisplaySetting
        {
            get { return _speedDisplaySetting; }
            set
            {
                _speedDisplaySetting = value;
                UserSettingsSerializer.SpeedDisplaySetting = value;
                NotifyPropertyChanged("SpeedDisplaySetting");
            }
        }

        public eDepthUnitsSetting DepthDisplaySetting
        {
            get { return _depthDisplaySetting; }
            set
            {
                _depthDisplaySetting = value;
                UserSettingsSerializer.DepthDisplaySetting = value;
                NotifyPropertyChanged("DepthDisplaySetting");
            }
        }

        /// <summary>
        /// Builds a new command on every get. Running it goes through the three public setters, so
        /// each of depth, speed and distance is persisted and raises its own notification.
        /// </summary>
        public ICommand USDisplaySettingsCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    DepthDisplaySetting = eDepthUnitsSetting.Feet;
                    SpeedDisplaySetting = eSpeedUnitsSetting.StatuteMilesHour;
                    DistanceUnitsSetting = eDistanceUnitsSetting.Feet;
                });
            }
        }

        /// <summary>
        /// Same as the US preset, but selects metres for depth and distance and kilometres per hour
        /// for speed.
        /// </summary>
        public ICommand MetricDisplaySettingsCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    DepthDisplaySetting = eDepthUnitsSetting.Metres;
                    SpeedDisplaySetting = eSpeedUnitsSetting.KilometersHour;
                    DistanceUnitsSetting = eDistanceUnitsSetting.Metres;
                });
            }
        }
        public eLanguage LanguageSetting
        {
            get { return _languageSetting; }
            set
            {
                // Only a real change does anything, so setting the current language again neither
                // resets the culture nor shows the dialog.
                if (value != _languageSetting)
                {
                    _languageSetting = value;
                    LanguageSelection.SelectedLanguage = value;
                    NotifyPropertyChanged("LanguageSetting");
                    // Setting the resource culture means strings looked up from
                    // Properties.Resources after this point come in the new language; the
                    // notification above fires before the culture changes.
                    Properties.Resources.Culture = LanguageSelection.CultureForLanguage(value);
                    var window = new LanguageChangeInfoWindow
                    {
                        DataContext = new DialogPopupViewModel(),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow
                        
                    };
                    
                    // ShowDialog is modal, so the setter does not return until the user closes the
                    // information window.
                    window.ShowDialog();
                }
            }
        }

        public bool ShowHiddenAssets
        {
            get { return _showHiddenAssets; }
            set
            {
                _showHiddenAssets = value;
                UserSettingsSerializer.ShowHiddenAssets = value;
                NotifyPropertyChanged("ShowHiddenAssets");
            }
        }

        public eDistanceUnitsSetting DistanceUnitsSetting
        {
            get { return _distanceUnitsSetting; }
            set
            {
                _distanceUnitsSetting = value;
                UserSettingsSerializer.DistanceUnitsSetting = value;
                NotifyPropertyChanged("DistanceUnitsSetting");
            }
        }

        /// <summary>
        /// This setter raises no change notification, so bound controls are not refreshed when
        /// the value is set from code.
        /// </summary>
        public bool UseHardwareGraphics
        {
            get => _useHardwareGraphics;
            set
            {
                _useHardwareGraphics = value;
                UserSettingsSerializer.UseHardwareGraphics = value;
            }
        }

        public bool ShowMapViewToolTips
        {
            get => _showMapViewToolTips;
            set
            {
                _showMapViewToolTips = value;
                UserSettingsSerializer.ShowMapViewToolTips = value;
                NotifyPropertyChanged("ShowMapViewToolTips");
            }
        }

        public bool UseWaypointClustering
        {
            get => _useWaypointClustering;
            set
            {
                _useWaypointClustering = value;
                UserSettingsSerializer.UseWaypointClustering = value;
                NotifyPropertyChanged("UseWaypointClustering");

            }
        }

        public ICommand ManageMapSourcesCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    ManageMapSources();
                });
            }
        }

        /// <summary>
        /// Opens the source manager modally and, once it closes, rebuilds the local list so any
        /// additions or removals made in the window appear here.
        /// </summary>
        private void ManageMapSources()
        {
            var vm = new ManageMapSourcesViewModel();
            var window = new ManageMapSourcesWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = vm,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
            UpdateMapSourcesList();
        }

        /// <summary>
        /// Clears and rebuilds the list from the manager, wrapping each source in a new view model,
        /// so the old wrappers (including a previously selected one) are no longer in the list.
        /// When the manager has no default, SelectedMapSource is left as it was.
        /// </summary>
        public void UpdateMapSourcesList()
        {
            MapSources.Clear();
            foreach (var source in GlobalMapSourceManager.Instance.MapSources)
            {
                MapSources.Add(new MapSourceViewModel(source));
            }

            if (GlobalMapSourceManager.Instance.DefaultMapSource != null)
            {
                // The default is found by matching CacheId. If no wrapper matches, the first
                // source is chosen, and because the setter calls UpdateDefaultMapSource, that
                // first source then becomes the manager's default.
                SelectedMapSource =
                    MapSources.FirstOrDefault(
                        p =>
                            p.BruTileMapTileSource.CacheId ==
                            GlobalMapSourceManager.Instance.DefaultMapSource.CacheId) ?? MapSources.First();
                UpdateDefaultMapSource();
            }
        }

        /// <summary>
        /// Created lazily on first access, which lets the constructor call UpdateMapSourcesList
        /// before any field is set.
        /// </summary>
        public ObservableNotifiableCollection<MapSourceViewModel> MapSources => _mapSources ?? (_mapSources = new ObservableNotifiableCollection<MapSourceViewModel>());

        public MapSourceViewModel SelectedMapSource
        {
            get { return _selectedMapSource; }
            set
            {
                _selectedMapSource = value;
                NotifyPropertyChanged("SelectedMapSource");
                // Every assignment, including one made from the UI, changes the global default map
                // source, not just this view.
                UpdateDefaultMapSource();
            }
        }

        public void UpdateDefaultMapSource()
        {
            if (SelectedMapSource != null)
            {

                // SetDefaultMapSource is only called when the selected tile source differs from
                // the current default, so re-selecting the existing default does nothing.
                if (SelectedMapSource?.BruTileMapTileSource != GlobalMapSourceManager.Instance.DefaultMapSource)
                {
                    GlobalMapSourceManager.Instance.SetDefaultMapSource(SelectedMapSource.BruTileMapTileSource);
                }
            }
        }
    }

    /// <summary>
    /// Lists the drives reported by System.IO.DriveInfo as DriveDetailsViewModel entries and hands
    /// the chosen drive's path to the callback supplied by the owner.
    /// </summary>
    public class AvailableDiskDrivesViewModel : ObservableObject
    {
        readonly Action<string> _selectAction;
        DriveDetailsViewModel _selectedFileDetails;
        readonly iTuner.UsbManager _usbManager;
        public AvailableDiskDrivesViewModel(Action<string> selectAction)
        {
            Header = "Drives";
            _selectAction = selectAction;
            RecentFileDetails = new System.Collections.ObjectModel.ObservableCollection<DriveDetailsViewModel>();
            _usbManager = new iTuner.UsbManager();
            // Any USB state change triggers a full rebuild of the list rather than adding or
            // removing just the affected drive.
            _usbManager.StateChanged += DoStateChanged;
            
            PopulateDrivesList();
        }

        void PopulateDrivesList()
        {
            // Each rebuild replaces every entry with a new view model, so IsEnabled values set
            // through EnableDrives are not carried over to the new entries.
            RecentFileDetails.Clear();
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                RecentFileDetails.Add(new DriveDetailsViewModel(drive,_selectAction));
            }
            
        }

        private void DoStateChanged(iTuner.UsbStateChangedEventArgs e)
        {
            PopulateDrivesList();
        }

        public RecentFileList FileList { get; private set; }

        public string Header { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<DriveDetailsViewModel> RecentFileDetails { get; set; }

        public void EnableDrives(bool enable)
        {
            foreach (var driveDetailsViewModel in RecentFileDetails)
            {
                driveDetailsViewModel.IsEnabled = enable;
            }
        }

        public DriveDetailsViewModel SelectedFileDetails
        {
            // The getter always returns null, so a bound selector never shows a lasting selection.
            // The stored field only stops the same entry from firing the callback twice in a row.
            get { return null; }
            set
            {
                // A null value or a repeat of the last pick skips the callback, but change
                // notification is raised either way.
                if (value != null && value != _selectedFileDetails)
                {
                    _selectedFileDetails = value;
                    _selectAction.Invoke(value.FullFilename);
                }
                NotifyPropertyChanged("SelectedFileDetails");
            }
        }

        /// <summary>
        /// Finds the entry whose FullFilename exactly equals fileRoot. It returns false both when
        /// that entry is not removable and when no entry matches.
        /// </summary>
        public bool IsRemovable(string fileRoot)
        {
            var deets = RecentFileDetails.FirstOrDefault(p => p.FullFilename == fileRoot);
            return deets != null && deets.IsRemovable;
        }
    }

}
