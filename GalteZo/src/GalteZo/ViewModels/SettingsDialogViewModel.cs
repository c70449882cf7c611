/*
 * Edits a working copy of the application-wide display and map settings for a dialog and commits
 * them on OK. The constructor copies each value from ApplicationSettingsViewModel.Instance into
 * fields or auto-properties. The setters change only that copy, except LanguageSetting, which
 * writes through at once. OK pushes back only the values that differ. Map sources are mirrored
 * from GlobalMapSourceManager into MapSources, with SelectedMapSource matched to the current
 * default. Managing sources opens a modal window and rebuilds the list once it closes.
 */
using GalteZo.Controls;
using GalteZo.Controls.MapSourceConfiguration;
using GalteZo.Core;
using GalteZo.MapTiles;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GalteZo.ViewModels
{
    public class SettingsDialogViewModel : DialogPopupViewModel
    {
        /// <summary>
        /// These fields hold the dialog's pending values; they reach the application settings only
        /// in OK.
        /// </summary>
        bool _showMapViewToolTips;
        private LorroZo.Core.Geo.Display.eGPSDisplaySetting _gpsDisplaySetting;
        private LorroZo.Core.Geo.Display.eSpeedUnitsSetting _speedDisplaySetting;
        private LorroZo.Core.Geo.Display.eDepthUnitsSetting _depthDisplaySetting;
        private eLanguage _languageSetting;
        private bool _showHiddenAssets;
        private LorroZo.Core.Geo.Display.eDistanceUnitsSetting _distanceUnitsSetting;
        private ObservableNotifiableCollection<MapSourceViewModel> _mapSources;
        private MapSourceViewModel _selectedMapSource;

        /// <summary>
        /// The map list is built first because it reads only GlobalMapSourceManager and the lazily
        /// created MapSources, so it does not depend on the fields copied below.
        /// </summary>
        public SettingsDialogViewModel()
        {
            UpdateMapSourcesList();

            _gpsDisplaySetting = ApplicationSettingsViewModel.Instance.GPSDisplaySetting;
            _speedDisplaySetting = ApplicationSettingsViewModel.Instance.SpeedDisplaySetting;
            _depthDisplaySetting = ApplicationSettingsViewModel.Instance.DepthDisplaySetting;
            _languageSetting = ApplicationSettingsViewModel.Instance.LanguageSetting;
            _showHiddenAssets = ApplicationSettingsViewModel.Instance.ShowHiddenAssets;
            _distanceUnitsSetting = ApplicationSettingsViewModel.Instance.DistanceUnitsSetting;
            // These three go through their properties, but only ShowMapViewToolTips raises
            // PropertyChanged; the two auto-properties are set without notification.
            UseHardwareGraphics = ApplicationSettingsViewModel.Instance.UseHardwareGraphics;
            UseWaypointClustering = ApplicationSettingsViewModel.Instance.UseWaypointClustering;
            ShowMapViewToolTips = ApplicationSettingsViewModel.Instance.ShowMapViewToolTips;
        }

        public bool ShowMapViewToolTips
        {
            get { return _showMapViewToolTips; }
            set
            {
                _showMapViewToolTips = value;
                NotifyPropertyChanged("ShowMapViewToolTips");
            }
        }

        public LorroZo.Core.Geo.Display.eGPSDisplaySetting GPSDisplaySetting
        {
            get { return _gpsDisplaySetting; }
            set
            {
                _gpsDisplaySetting = value;
                NotifyPropertyChanged("GPSDisplaySetting");
            }
        }

        public LorroZo.Core.Geo.Display.eSpeedUnitsSetting SpeedDisplaySetting
        {
            get { return _speedDisplaySetting; }
            set
            {
                _speedDisplaySetting = value;
                NotifyPropertyChanged("SpeedDisplaySetting");
            }
        }

        public LorroZo.Core.Geo.Display.eDepthUnitsSetting DepthDisplaySetting
        {
            get { return _depthDisplaySetting; }
            set
            {
                _depthDisplaySetting = value;
                NotifyPropertyChanged("DepthDisplaySetting");
            }
        }

        /// <summary>
        /// Auto-property with no change notification; OK compares it with the application value and
        /// copies it back.
        /// </summary>
        public bool UseWaypointClustering { get; set; }

        /// <summary>
        /// Each read of this getter creates a new DelegateCommand. The preset sets depth to feet,
        /// speed to knots and distance to miles through the notifying setters, so bound controls
        /// refresh. The GPS display format is left as it is, and nothing is committed until OK.
        /// </summary>
        public ICommand USDisplaySettingsCommand
        {
            get
            {
                return new DelegateCommand(p =>
                                           {
                                               DepthDisplaySetting = LorroZo.Core.Geo.Display.eDepthUnitsSetting.DepthFeet;
                                               SpeedDisplaySetting = LorroZo.Core.Geo.Display.eSpeedUnitsSetting.SpeedKnots;
                                               DistanceUnitsSetting = LorroZo.Core.Geo.Display.eDistanceUnitsSetting.Miles;

                                           });
            }
        }

        /// <summary>
        /// Metric counterpart of the preset above: meters, kilometers per hour and kilometers, also
        /// pending until OK.
        /// </summary>
        public ICommand MetricDisplaySettingsCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    DepthDisplaySetting = LorroZo.Core.Geo.Display.eDepthUnitsSetting.DepthMeters;
                    SpeedDisplaySetting = LorroZo.Core.Geo.Display.eSpeedUnitsSetting.SpeedKph;
                    DistanceUnitsSetting = LorroZo.Core.Geo.Display.eDistanceUnitsSetting.Kilometers;

                });
            }
        }

        public eLanguage LanguageSetting
        {
            get { return _languageSetting; }
            set
            {
                // Unlike the other settings, a change is written to
                // ApplicationSettingsViewModel.Instance at once, and OK does not handle language
                // at all. Assigning the current value again does nothing and raises no
                // notification.
                if (value != _languageSetting)
                {
                    _languageSetting = value;
                    ApplicationSettingsViewModel.Instance.LanguageSetting = value;
                    NotifyPropertyChanged("LanguageSetting");
                }
            }
        }




        public bool ShowHiddenAssets
        {
            get
            {
                return _showHiddenAssets;
            }

            set
            {
                _showHiddenAssets = value;
                NotifyPropertyChanged("ShowHiddenAssets");
            }
        }

        public LorroZo.Core.Geo.Display.eDistanceUnitsSetting DistanceUnitsSetting
        {
            get { return _distanceUnitsSetting; }
            set
            {
                _distanceUnitsSetting = value;
                NotifyPropertyChanged("DistanceUnitsSetting");
            }
        }


        /// <summary>
        /// Compared in OK, where a change shows a restart notice before the value is stored.
        /// </summary>
        public bool UseHardwareGraphics { get; set; }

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
        /// ShowDialog blocks until the management window closes, so the lists are rebuilt only
        /// after the user's edits. Both this dialog's list and the application-wide list are
        /// refreshed.
        /// </summary>
        private void ManageMapSources()
        {
            ManageMapSourcesViewModel manageMapSourcesViewModel = new ManageMapSourcesViewModel();
            var mapSourcesWindow = new ManageMapSourcesWindow()
            {
                Owner = Application.Current.MainWindow,
                DataContext = manageMapSourcesViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            mapSourcesWindow.ShowDialog();
            UpdateMapSourcesList();
            ApplicationSettingsViewModel.Instance.UpdateMapSourcesList();
        }

        /// <summary>
        /// Rebuilds MapSources from scratch, wrapping each manager source in a new
        /// MapSourceViewModel, so earlier view-model instances are dropped from the list.
        /// </summary>
        public void UpdateMapSourcesList()
        {
            MapSources.Clear();
            foreach (var mapSource in GlobalMapSourceManager.Instance.MapSources)
            {
                MapSources.Add(new MapSourceViewModel(mapSource));
            }

            // When a default exists, the entry with the same CacheId is selected, falling back to
            // the first entry. UpdateDefaultMapSource then changes the manager's default only if
            // the selected source object is not already it. With no default, SelectedMapSource
            // keeps whatever object it held before.
            if (GlobalMapSourceManager.Instance.DefaultMapSource != null)
            {
                SelectedMapSource = MapSources.FirstOrDefault(p => p.BruTileMapTileSource.CacheId == GlobalMapSourceManager.Instance.DefaultMapSource.CacheId) ?? MapSources.First();
                UpdateDefaultMapSource();
            }
        }

        public ObservableNotifiableCollection<MapSourceViewModel> MapSources
        {
            // Created on first access, so UpdateMapSourcesList can run from the constructor before
            // any other field is set.
            get { return _mapSources ?? (_mapSources = new ObservableNotifiableCollection<MapSourceViewModel>()); }
        }

        public MapSourceViewModel SelectedMapSource
        {
            get { return _selectedMapSource; }
            set
            {
                _selectedMapSource = value;
                NotifyPropertyChanged("SelectedMapSource");
            }
        }


        /// <summary>
        /// Pushes the selection to GlobalMapSourceManager. It compares the tile-source objects with
        /// != rather than by CacheId, and does nothing when no entry is selected.
        /// </summary>
        public void UpdateDefaultMapSource()
        {
            if (SelectedMapSource != null)
            {
                if (SelectedMapSource?.BruTileMapTileSource != GlobalMapSourceManager.Instance.DefaultMapSource)
                {
                    GlobalMapSourceManager.Instance.SetDefaultMapSource(SelectedMapSource.BruTileMapTileSource);
                }
            }
        }


        /// <summary>
        /// Commits the pending values: each is written to ApplicationSettingsViewModel.Instance
        /// only when it differs, so unchanged settings cause no assignment there. base.OK() runs
        /// last, after every write and the possible restart notice.
        /// </summary>
        protected override void OK()
        {
            if (_gpsDisplaySetting != ApplicationSettingsViewModel.Instance.GPSDisplaySetting)
            {
                ApplicationSettingsViewModel.Instance.GPSDisplaySetting = _gpsDisplaySetting;
            }

            if (_distanceUnitsSetting != ApplicationSettingsViewModel.Instance.DistanceUnitsSetting)
            {
                ApplicationSettingsViewModel.Instance.DistanceUnitsSetting = _distanceUnitsSetting;
            }

            if (_speedDisplaySetting != ApplicationSettingsViewModel.Instance.SpeedDisplaySetting)
            {
                ApplicationSettingsViewModel.Instance.SpeedDisplaySetting = _speedDisplaySetting;
            }

            if (_depthDisplaySetting != ApplicationSettingsViewModel.Instance.DepthDisplaySetting)
            {
                ApplicationSettingsViewModel.Instance.DepthDisplaySetting = _depthDisplaySetting;
            }

            if (UseWaypointClustering != ApplicationSettingsViewModel.Instance.UseWaypointClustering)
            {
                ApplicationSettingsViewModel.Instance.UseWaypointClustering = UseWaypointClustering;
            }

            // Update map source if it changed.
            if (SelectedMapSource != null && SelectedMapSource.BruTileMapTileSource.CacheId != GlobalMapSourceManager.Instance.DefaultMapSource?.CacheId)
            {
                // The ?. above makes a missing default count as a change. After the manager's
                // default is updated, the application-wide map source list is rebuilt.
                UpdateDefaultMapSource();
                ApplicationSettingsViewModel.Instance.UpdateMapSourcesList();
            }

            if (_showHiddenAssets != ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
            {
                ApplicationSettingsViewModel.Instance.ShowHiddenAssets = _showHiddenAssets;
            };

            if (ShowMapViewToolTips != ApplicationSettingsViewModel.Instance.ShowMapViewToolTips)
            {
                ApplicationSettingsViewModel.Instance.ShowMapViewToolTips = ShowMapViewToolTips;
            }

            // A changed hardware-graphics choice first shows a modal message saying a restart is
            // needed. The new value is stored only after that message is closed.
            if (UseHardwareGraphics != ApplicationSettingsViewModel.Instance.UseHardwareGraphics)
            {
                var dialog = new MessageWindow()
                {
                    DataContext = new MessageWindowViewModel("Restart Required", "The LorroZo Waypoint Manager must be restarted before changes to hardware graphics preferences can take effect.", false),
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                dialog.ShowDialog();
                ApplicationSettingsViewModel.Instance.UseHardwareGraphics = UseHardwareGraphics;
            }
            base.OK();
        }
    }
}
