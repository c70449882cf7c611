/*
 * Static facade over the user-scoped Settings.Default store, with one property per setting. Every
 * setter writes its value and saves the whole store straight away. SequenceNumber has no setter;
 * its getter bumps the stored counter without saving. The getters for CSV options, recent lists,
 * background images, per-file settings and waypoint options create a default on first read, store
 * it and save it, so they never return null. Background images are converted between
 * BackgroundImage objects and the serializable BackgroundImageListSettings, and per-file settings
 * are looked up and replaced through PerFileSettingsList.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Security.Principal;
using System.Windows;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.TextFileImporters;
using GalteZo.MapTiles;
using GalteZo.Models;
using GalteZo.Properties;
using GalteZo.ViewModels;
using Settings = GalteZo.Properties.Settings;

namespace GalteZo.UserSettings
{
    class UserSettingsSerializer
    {


        /// <summary>
        /// ApplicationSettingsBase.Save writes every user-scoped setting, not only the one just
        /// changed.
        /// </summary>
        public static void Save()
        {
            Settings.Default.Save();
        }

        public static string WindowLayout
        {
            get { return Properties.Settings.Default.WindowLayout; }
            set
            {
                Properties.Settings.Default.WindowLayout = value;
                Save();
            }
        }

        public static bool ShowDXWarning
        {
            get { return Properties.Settings.Default.ShowDXWarning; }
            set
            {
                Properties.Settings.Default.ShowDXWarning = value;
                Save();
            }
        }


        public static CsvImportOptions CsvImportOptions
        {
            get
            {
                var csvImportOptions = Settings.Default.CsvImportOptions;
                // A missing value is replaced by a new CsvImportOptions that is stored and saved,
                // so later reads return that same instance.
                if (csvImportOptions != null)
                    return csvImportOptions;

                csvImportOptions = new CsvImportOptions();
                Settings.Default.CsvImportOptions = csvImportOptions;
                Settings.Default.Save();

                return csvImportOptions;

            }
            set
            {
                Settings.Default.CsvImportOptions = value;
                Settings.Default.Save();
            }
        }

        public static long SequenceNumber
        {
            get
            {
                // Returns the current value and stores value+1, so a stored 7 returns 7 and leaves
                // 8. Every read consumes a number, and the increment is persisted only when some
                // later Save runs.
                var n = Settings.Default.SequenceNumber;
                Settings.Default.SequenceNumber = n + 1;
                return n;
            }
            
        }

        public static eLanguage Language
        {
            get { return Properties.Settings.Default.Language; }
            set
            {
                Properties.Settings.Default.Language = value;
                Properties.Settings.Default.Save();
            }
        }

        public static LorroZo.Core.Geo.Display.eTemperatureUnitsSetting TemperatureUnitsSetting
        {
            get { return Properties.Settings.Default.TemperatureUnitsSetting; }
            set
            {
                Properties.Settings.Default.TemperatureUnitsSetting = value;
                Properties.Settings.Default.Save();
            }
        }

        public static ApplicationWindowState ApplicationWindowState
        {
            // Unlike the list settings, this getter creates no default, so it returns whatever the
            // store holds.
            get { return Properties.Settings.Default.WindowState; }
            set
            {
                Properties.Settings.Default.WindowState = value;
                Properties.Settings.Default.Save();
            }
        }

        public static RecentFileList RecentSonarLogFiles
        {
            get
            {
                // The returned list is the stored instance, so edits to its RecentFiles stay in
                // memory and are written by the next Save from any setting.
                var recentFileList = Settings.Default.RecentSonarLogFiles;
                if (recentFileList != null)
                    return recentFileList;

                recentFileList = new RecentFileList();
                Settings.Default.RecentSonarLogFiles = recentFileList;
                Settings.Default.Save();

                return recentFileList;
            }
            set
            {
                Settings.Default.RecentSonarLogFiles = value;
                Settings.Default.Save();
            }
        }

        public static RecentFileList RecentFolders
        {
            get
            {
                var recentFileList = Settings.Default.RecentFolders;
                if (recentFileList != null)
                    return recentFileList;

                recentFileList = new RecentFileList();
                Settings.Default.RecentFolders = recentFileList;
                Settings.Default.Save();

                return recentFileList;
            }
            set
            {
                Settings.Default.RecentFolders = value;
                Settings.Default.Save();
            }
        }


        public static string LocalSonarLogDrive
        {
            get
            {
                // An unset or empty path is replaced by a folder under the user's Documents
                // directory. Assigning it through the setter saves it, so later reads return the
                // stored path.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LocalSonarLogDrive))
                {
                    LocalSonarLogDrive = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                               "\\LorroZo Software\\Sonar Log Files";
                }

                return Properties.Settings.Default.LocalSonarLogDrive;
            }
            set
            {
                Properties.Settings.Default.LocalSonarLogDrive = value;
                Properties.Settings.Default.Save();
            }
        }


        public static List<BackgroundImage> BackgroundImages
        {
            get
            {
                // note: deliberately converting a List<BackgroundImageSettings>
                // into a List<BackgroundImage>

                var backgroundImagesList = new List<BackgroundImage>();
                // Builds new objects on every read, copying file name, opacity and visibility.
                // Editing the returned list or its items changes nothing stored, so changes must
                // go through SetBackgroundImages.
                foreach (var backgroundImageSettings in BackgroundImageSettings.BackgroundImageSettings)
                {
                    backgroundImagesList.Add(new BackgroundImage(backgroundImageSettings.FullFilename)
                    {
                        Opacity = backgroundImageSettings.Opacity,
                        Visible = backgroundImageSettings.Visible
                    });
                }

                return backgroundImagesList;
            }
        }

        public static void SetBackgroundImages(IEnumerable<BackgroundImage> images)
        {
            // Replaces the whole stored list in the given order rather than merging, so images not
            // passed in are dropped. The property setter saves.
            var imagesList = new BackgroundImageListSettings();

            foreach (var backgroundImage in images)
            {
                imagesList.BackgroundImageSettings.Add(new BackgroundImageSettings()
                {
                    FullFilename = backgroundImage.FullFilename,
                    Opacity = backgroundImage.Opacity,
                    Visible = backgroundImage.Visible

                });
            }

            BackgroundImageSettings = imagesList;
        }


        public static BackgroundImageListSettings BackgroundImageSettings
        {
            get
            {
                var backgroundImages = Settings.Default.BackgroundImages;
                if (backgroundImages != null)
                    return backgroundImages;

                backgroundImages = new BackgroundImageListSettings();
                Settings.Default.BackgroundImages = backgroundImages;
                Settings.Default.Save();

                return backgroundImages;

            }
            set
            {
                Settings.Default.BackgroundImages = value;
                Settings.Default.Save();
            }
        }




        public static PerFileSettingsList PerFileSettingsList
        {
            get
            {
                var settings = Settings.Default.PerFileSettings;
                if (settings != null)
                    return settings;

                settings = new PerFileSettingsList();
                Settings.Default.PerFileSettings = settings;
                Settings.Default.Save();

                return settings;
            }
            set
            {
                Settings.Default.PerFileSettings = value;
                Settings.Default.Save();
            }
        }

        public static PerFileSettings SettingsForFile(string fullFilename)
        {
            // The getter guarantees the list is non-null before settings_for_file is called on it.
            var settings = PerFileSettingsList;
            return settings.settings_for_file(fullFilename);
        }

        public static void SaveSettingsForFile(PerFileSettings settings)
        {
            var settingsList = PerFileSettingsList;
            // Updates the stored list in place, then writes the same list object back to the store
            // and saves every setting.
            settingsList.set_settings_for_file(settings);

            Settings.Default.PerFileSettings = PerFileSettingsList;
            Settings.Default.Save();
        }



        public static bool UpgradeRequired
        {
            get { return Properties.Settings.Default.UpgradeRequired; }
            set
            {
                Properties.Settings.Default.UpgradeRequired = value;
                Properties.Settings.Default.Save();
            }
        }

        public static bool ShowNavigationExportWarning
        {
            get { return Properties.Settings.Default.ShowNavigationExportWarning; }
            set
            {
                Settings.Default.ShowNavigationExportWarning = value;
                Save();
            }
        }

        public static bool ShowMapViewToolTips
        {
            get { return Properties.Settings.Default.ShowMapViewToolTips; }
            set
            {
                Settings.Default.ShowMapViewToolTips = value;
                Save();
            }
        }

        public static bool UseWaypointClustering
        {
            get { return Properties.Settings.Default.UseWaypointClustering; }
            set
            {
                Properties.Settings.Default.UseWaypointClustering = value;
                Save();
            }
        }

        public static LorroZo.Core.Geo.Display.eGPSDisplaySetting GPSDisplaySetting
        {
            get { return Properties.Settings.Default.GPSDisplaySetting; }
            set
            {
                Properties.Settings.Default.GPSDisplaySetting = value;
                Save();
            }
        }

        public static LorroZo.Core.Geo.Display.eDepthUnitsSetting DepthDisplaySetting
        {
            get { return Properties.Settings.Default.DepthDisplaySetting; }
            set
            {
                Properties.Settings.Default.DepthDisplaySetting = value;
                Save();
            }
        }

        public static LorroZo.Core.Geo.Display.eSpeedUnitsSetting SpeedDisplaySetting
        {
            get { return Properties.Settings.Default.SpeedDisplaySetting; }
            set
            {
                Properties.Settings.Default.SpeedDisplaySetting = value;
                Save();
            }
        }

        /// <summary>
        /// Runs ApplicationSettingsBase.Upgrade, which copies values from a previously installed
        /// version, only while the flag is set. Clearing the flag afterwards through its saving
        /// setter overrides any flag value the upgrade copied and stops later starts from repeating
        /// it.
        /// </summary>
        public static void check_for_upgrade()
        {
            if (!UpgradeRequired)
                return;

            Properties.Settings.Default.Upgrade();
            UpgradeRequired = false;
        }

        public static string DefaultMapSource
        {
            get { return Settings.Default.DefaultMapSource; }
            set
            {
                Properties.Settings.Default.DefaultMapSource = value;
                Save();
            }
        }

        /// <summary>
        /// Returned as stored, with no default created, like the other simple settings.
        /// </summary>
        public static SerializableMapSourceCollection MapTileSources
        {
            get { return Properties.Settings.Default.MapTileSources; }
            set
            {
                Properties.Settings.Default.MapTileSources = value;
                Save();
            }
        }

        public static SerializableWMTSServerDetailsCollection WMTSServers
        {
            get { return Properties.Settings.Default.WMTSServerDetails; }
            set
            {
                Properties.Settings.Default.WMTSServerDetails = value;
                Save();
            }

        }

        public static int ExportFileTypeFilterIndex
        {
            get { return Properties.Settings.Default.ExportFileTypeFilterIndex; }
            set
            {
                Properties.Settings.Default.ExportFileTypeFilterIndex = value;
                Save();
            }

        }

        /// <summary>
        /// Stored as given; the designer default for the import index is 1.
        /// </summary>
        public static int ImportFileTypeFilterIndex
        {
            get { return Properties.Settings.Default.ImportFileTypeFilterIndex; }
            set
            {
                Properties.Settings.Default.ImportFileTypeFilterIndex = value;
                Save();
            }

        }

        public static bool ReplaceExistingAssetsOnLoad
        {
            get { return Properties.Settings.Default.ReplaceExistingAssetsOnLoad; }
            set
            {
                Properties.Settings.Default.ReplaceExistingAssetsOnLoad = value;
                Save();
            }
        }

        public static bool ShowHiddenAssets
        {
            get { return Properties.Settings.Default.ShowHiddenAssets; }
            set
            {
                Properties.Settings.Default.ShowHiddenAssets = value;
                Save();
            }
        }

        public static bool UseHardwareGraphics
        {
            get { return Properties.Settings.Default.UseHardwareGraphics; }
            set
            {
                Properties.Settings.Default.UseHardwareGraphics = value;
                Save();
            }
        }

        public static LorroZo.Core.Geo.Display.eDistanceUnitsSetting DistanceUnitsSetting
        {
            get { return Properties.Settings.Default.DistanceUnitsSettings; }
            set
            {
                Properties.Settings.Default.DistanceUnitsSettings = value;
                Save();
            }

        }

        public static RecentWaypointSettings RecentWaypointSettings
        {
            get
            {
                var report = Settings.Default.RecentWaypointSettings;
                if (report == null)
                {
                    report = new RecentWaypointSettings();
                    Settings.Default.RecentWaypointSettings = report;
                    Settings.Default.Save();
                }

                return report;
            }
            set
            {
                Settings.Default.RecentWaypointSettings = value;
                Settings.Default.Save();
            }
        }

        public static WaypointDuplicateOptions WaypointDuplicateOptions
        {
            get
            {
                var report = Settings.Default.WaypointDuplicateOptions;
                if (report == null)
                {
                    // When depths are shown in feet, the default range is 50 feet converted to
                    // centimetres by UnitsConversion and divided by 100 to give metres; otherwise
                    // it is a plain 15 metres.
                    var defaultRange = DepthDisplaySetting == LorroZo.Core.Geo.Display.eDepthUnitsSetting.feet ?
                        UnitsConversion.depth_in_units_to_depth_cm(50,
                            DepthDisplaySetting) / 100 :
                        15; // 50 feet by default
                    // New options start in the SameLocation range mode, with name and time
                    // matching switched off, and are saved at once.
                    report = new WaypointDuplicateOptions
                    {
                        RangeOrExact = ViewModels.DuplicateWaypointManagerWindowViewModel.eDuplicateRange.SameLocation,
                        WaypointRangeMetres = defaultRange,
                        UseName = false,
                        UseTime = false
                    };

                    Settings.Default.WaypointDuplicateOptions = report;
                    Settings.Default.Save();
                }

                return report;
            }
            set
            {
                Settings.Default.WaypointDuplicateOptions = value;
                Settings.Default.Save();
            }
        }


        /// <summary>
        /// The sonar view toggles below use the same write-then-save pattern, with the default
        /// values coming from the settings store.
        /// </summary>
        public static bool SonarShowDepthScale
        {
            get { return Properties.Settings.Default.SonarShowDepthScale; }
            set
            {
                Properties.Settings.Default.SonarShowDepthScale = value;
                Save();
            }

        }

        public static bool SonarShowDataPanel
        {
            get { return Properties.Settings.Default.SonarShowDataPanel; }
            set
            {
                Properties.Settings.Default.SonarShowDataPanel = value;
                Save();
            }

        }

        public static bool SonarSamplerMode
        {
            get { return Properties.Settings.Default.SonarSamplerMode; }
            set
            {
                Properties.Settings.Default.SonarSamplerMode = value;
                Save();
            }

        }
    }
}
