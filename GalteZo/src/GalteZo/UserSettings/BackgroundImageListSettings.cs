/*
 * Settings for background images, one entry per image with its file path, opacity and visibility,
 * kept in a list that the getter creates on first read, so reads never return null.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using GalteZo.Controls;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class BackgroundImageSettings
    {
        public string FullFilename { get; set; }
        public double Opacity { get; set; }
        public bool Visible { get; set; }
    }


    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class BackgroundImageListSettings : System.ICloneable
    {
        private List<BackgroundImageSettings> _backgroundImageSettings = null;
        [XmlArrayItem(typeof(BackgroundImageSettings))]
        public List<BackgroundImageSettings> BackgroundImageSettings
        {
            get { return _backgroundImageSettings ?? (_backgroundImageSettings = new List<BackgroundImageSettings>()); }
            set { _backgroundImageSettings = value; }
        }

        /// <summary>
        /// The copy gets its own list, so adding or removing entries leaves this object unchanged,
        /// but both lists hold the same BackgroundImageSettings objects, so editing an entry's
        /// opacity shows in both.
        /// </summary>
        public object Clone()
        {
            return new BackgroundImageListSettings
            {
                BackgroundImageSettings = new List<BackgroundImageSettings>(this.BackgroundImageSettings)
            };
        }
    }
}
