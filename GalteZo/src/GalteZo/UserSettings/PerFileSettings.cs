/*
 * Settings kept for one sonar file: its name, a playback position in milliseconds and a
 * per-channel settings list that is created empty on first read.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using LorroZo.Core;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class PerFileSettings : System.ICloneable
    {
        private List<SonarChannelSettings> _sonar_channel_settings = null;

        public PerFileSettings()
        {
        }

        public string FileName { get; set; }
        public double SonarFilePositionMs { get; set; }
        [XmlArrayItem(typeof(SonarChannelSettings))]
        public List<SonarChannelSettings> SonarChannelSettings
        {
            get { return _sonar_channel_settings ?? (_sonar_channel_settings = new List<SonarChannelSettings>()); }
            set { _sonar_channel_settings = value; }
        }

        /// <summary>
        /// Builds a copy with the same file name and a new list holding the same channel objects;
        /// PerFileSettingsList uses it to start a new file's entry from the default entry.
        /// </summary>
        public object Clone()
        {
            return new PerFileSettings()
            {
                FileName = this.FileName,
                SonarChannelSettings = new List<SonarChannelSettings>(this.SonarChannelSettings)
            };
        }
    }
}
