namespace GalteZo.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<BackgroundImageListSettings xmlns:xsi=\"http://w" +
            "ww.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r" +
            "\n  <BackgroundImageSettings />\r\n</BackgroundImageListSettings>")]
        public global::GalteZo.UserSettings.BackgroundImageListSettings BackgroundImages {
            get {
                return ((global::GalteZo.UserSettings.BackgroundImageListSettings)(this["BackgroundImages"]));
            }
            set {
                this["BackgroundImages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ImportFileTypeFilterIndex {
            get {
                return ((int)(this["ImportFileTypeFilterIndex"]));
            }
            set {
                this["ImportFileTypeFilterIndex"] = value;
            }
        }
    }
}
