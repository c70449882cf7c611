/*
 * Describes the order and visibility of the sonar channel views, one entry per channel with a
 * position index. SonarLayoutSettings starts from a default layout and gives XML an array
 * property, so a loaded layout replaces the defaults instead of being added after them.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using LorroZo.Core;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class SonarChannelLayoutSettings : System.ICloneable
    {
        public eSonarChannel Channel { get; set; }
        public bool Visibile { get; set; }
        public int Index { get; set; }

        public object Clone()
        {
            return new SonarChannelLayoutSettings()
            {
                Channel = this.Channel,
                Visibile = this.Visibile,
                Index = Index
            };
        }
    }

    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class SonarLayoutSettings : System.ICloneable
    {
        private List<SonarChannelLayoutSettings> _sonarChannelLayoutSettings = null;
        [XmlIgnore]
        public List<SonarChannelLayoutSettings> SonarChannelLayoutSettings
        {
            get { return _sonarChannelLayoutSettings ?? (_sonarChannelLayoutSettings = new List<SonarChannelLayoutSettings>()); }
            set { _sonarChannelLayoutSettings = value; }
        }

        /// <summary>
        /// XmlSerializer fills a list-typed property by reading it and appending, which would keep
        /// the four constructor entries, whereas an array is assigned through the setter in one
        /// step. The getter returns a fresh array, so changes to it never reach the list, and
        /// assigning null leaves an empty list on the next read.
        /// </summary>
        [XmlArray("SonarChannelLayoutSettings")]
        [XmlArrayItem(typeof(SonarChannelLayoutSettings))]
        public SonarChannelLayoutSettings[] SonarChannelLayoutSettingsItems
        {
            get { return SonarChannelLayoutSettings.ToArray(); }
            set { _sonarChannelLayoutSettings = value == null ? null : new List<SonarChannelLayoutSettings>(value); }
        }

        /// <summary>
        /// The XML serializer calls this constructor before assigning the stored list, which then
        /// replaces these defaults.
        /// </summary>
        public SonarLayoutSettings()
        {
            // Default order: PrimaryHigh at index 0, then PrimaryLow, SecondaryLow and
            // SecondaryHigh at 1 to 3, all visible.
            SonarChannelLayoutSettings.Add(new SonarChannelLayoutSettings(){ Channel = eSonarChannel.PrimaryHigh, Index = 0, Visibile = true});
            SonarChannelLayoutSettings.Add(new SonarChannelLayoutSettings() { Channel = eSonarChannel.PrimaryLow, Index = 1, Visibile = true});
            SonarChannelLayoutSettings.Add(new SonarChannelLayoutSettings() { Channel = eSonarChannel.SecondaryLow, Index = 2, Visibile = true});
            SonarChannelLayoutSettings.Add(new SonarChannelLayoutSettings() { Channel = eSonarChannel.SecondaryHigh, Index = 3, Visibile = true});
        }

        public object Clone()
        {
            // The new object first gets the four default entries, which this assignment replaces
            // with a new list holding the same entry objects.
            return new SonarLayoutSettings()
            {
                SonarChannelLayoutSettings = new List<SonarChannelLayoutSettings>(SonarChannelLayoutSettings)
            };
        }
    }
}
