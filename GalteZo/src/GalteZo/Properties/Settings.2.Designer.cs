namespace GalteZo.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.UserSettings.RecentFileList RecentSonarLogFiles {
            get {
                return ((GalteZo.UserSettings.RecentFileList)(this["RecentSonarLogFiles"]));
            }
            set {
                this["RecentSonarLogFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.UserSettings.RecentFileList RecentFolders {
            get {
                return ((GalteZo.UserSettings.RecentFileList)(this["RecentFolders"]));
            }
            set {
                this["RecentFolders"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public LorroZo.Models.Sonar.sonar_log_import_options SonarLogFileImportOptions {
            get {
                return ((LorroZo.Models.Sonar.sonar_log_import_options)(this["SonarLogFileImportOptions"]));
            }
            set {
                this["SonarLogFileImportOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.UserSettings.PerFileSettingsList PerFileSettings {
            get {
                return ((GalteZo.UserSettings.PerFileSettingsList)(this["PerFileSettings"]));
            }
            set {
                this["PerFileSettings"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DegreesMinutesDecimal")]
        public global::LorroZo.Core.Geo.Display.eGPSDisplaySetting GPSDisplaySetting {
            get {
                return ((global::LorroZo.Core.Geo.Display.eGPSDisplaySetting)(this["GPSDisplaySetting"]));
            }
            set {
                this["GPSDisplaySetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Metric")]
        public LorroZo.Core.Geo.Display.eDepthUnitsSetting DepthDisplaySetting {
            get {
                return ((LorroZo.Core.Geo.Display.eDepthUnitsSetting)(this["DepthDisplaySetting"]));
            }
            set {
                this["DepthDisplaySetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Knots")]
        public LorroZo.Core.Geo.Display.eSpeedUnitsSetting SpeedDisplaySetting {
            get {
                return ((LorroZo.Core.Geo.Display.eSpeedUnitsSetting)(this["SpeedDisplaySetting"]));
            }
            set {
                this["SpeedDisplaySetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.UserSettings.ApplicationWindowState WindowState {
            get {
                return ((GalteZo.UserSettings.ApplicationWindowState)(this["WindowState"]));
            }
            set {
                this["WindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Centigrade")]
        public LorroZo.Core.Geo.Display.eTemperatureUnitsSetting TemperatureUnitsSetting {
            get {
                return ((LorroZo.Core.Geo.Display.eTemperatureUnitsSetting)(this["TemperatureUnitsSetting"]));
            }
            set {
                this["TemperatureUnitsSetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public GalteZo.eLanguage Language {
            get {
                return ((global::GalteZo.eLanguage)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long SequenceNumber {
            get {
                return ((long)(this["SequenceNumber"]));
            }
            set {
                this["SequenceNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.MapTiles.SerializableWMTSServerDetailsCollection WMTSServerDetails {
            get {
                return ((GalteZo.MapTiles.SerializableWMTSServerDetailsCollection)(this["WMTSServerDetails"]));
            }
            set {
                this["WMTSServerDetails"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultMapSource {
            get {
                return ((string)(this["DefaultMapSource"]));
            }
            set {
                this["DefaultMapSource"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.MapTiles.SerializableMapSourceCollection MapTileSources {
            get {
                return ((GalteZo.MapTiles.SerializableMapSourceCollection)(this["MapTileSources"]));
            }
            set {
                this["MapTileSources"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowHiddenAssets {
            get {
                return ((bool)(this["ShowHiddenAssets"]));
            }
            set {
                this["ShowHiddenAssets"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReplaceExistingAssetsOnLoad {
            get {
                return ((bool)(this["ReplaceExistingAssetsOnLoad"]));
            }
            set {
                this["ReplaceExistingAssetsOnLoad"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseHardwareGraphics {
            get {
                return ((bool)(this["UseHardwareGraphics"]));
            }
            set {
                this["UseHardwareGraphics"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Metric")]
        public LorroZo.Core.Geo.Display.eDistanceUnitsSetting DistanceUnitsSettings {
            get {
                return ((LorroZo.Core.Geo.Display.eDistanceUnitsSetting)(this["DistanceUnitsSettings"]));
            }
            set {
                this["DistanceUnitsSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::LorroZo.FileHandling.TextFileImporters.CsvImportOptions CsvImportOptions {
            get {
                return ((global::LorroZo.FileHandling.TextFileImporters.CsvImportOptions)(this["CsvImportOptions"]));
            }
            set {
                this["CsvImportOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocalSonarLogDrive {
            get {
                return ((string)(this["LocalSonarLogDrive"]));
            }
            set {
                this["LocalSonarLogDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SonarShowDataPanel {
            get {
                return ((bool)(this["SonarShowDataPanel"]));
            }
            set {
                this["SonarShowDataPanel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SonarShowDepthScale {
            get {
                return ((bool)(this["SonarShowDepthScale"]));
            }
            set {
                this["SonarShowDepthScale"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SonarSamplerMode {
            get {
                return ((bool)(this["SonarSamplerMode"]));
            }
            set {
                this["SonarSamplerMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseWaypointClustering {
            get {
                return ((bool)(this["UseWaypointClustering"]));
            }
            set {
                this["UseWaypointClustering"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowMapViewToolTips {
            get {
                return ((bool)(this["ShowMapViewToolTips"]));
            }
            set {
                this["ShowMapViewToolTips"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ExportFileTypeFilterIndex {
            get {
                return ((int)(this["ExportFileTypeFilterIndex"]));
            }
            set {
                this["ExportFileTypeFilterIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowDXWarning {
            get {
                return ((bool)(this["ShowDXWarning"]));
            }
            set {
                this["ShowDXWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.UserSettings.RecentWaypointSettings RecentWaypointSettings {
            get {
                return ((GalteZo.UserSettings.RecentWaypointSettings)(this["RecentWaypointSettings"]));
            }
            set {
                this["RecentWaypointSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public GalteZo.ViewModels.WaypointDuplicateOptions WaypointDuplicateOptions {
            get {
                return ((GalteZo.ViewModels.WaypointDuplicateOptions)(this["WaypointDuplicateOptions"]));
            }
            set {
                this["WaypointDuplicateOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowLayout {
            get {
                return ((string)(this["WindowLayout"]));
            }
            set {
                this["WindowLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowNavigationExportWarning {
            get {
                return ((bool)(this["ShowNavigationExportWarning"]));
            }
            set {
                this["ShowNavigationExportWarning"] = value;
            }
        }
    }
}
