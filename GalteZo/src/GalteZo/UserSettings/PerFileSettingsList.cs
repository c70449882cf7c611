/*
 * Holds settings for every sonar file in one list and returns a file's entry, creating it from a
 * shared default entry when it is missing; the default entry lives in the same list under
 * DEFAULT_TRACK_NAME.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class PerFileSettingsList
    {
        public const string DEFAULT_TRACK_NAME = "_default_track_settings_";
        private List<PerFileSettings> _per_file_settings = null;

        [XmlArrayItem(typeof(PerFileSettings))]
        public List<PerFileSettings> PerFile
        {
            get { return _per_file_settings ?? (_per_file_settings = new List<PerFileSettings>()); }
            set { _per_file_settings = value; }
        }

        /// <summary>
        /// The match here is exact, and an empty entry is added when none exists, so the default
        /// entry is in the list after the first call.
        /// </summary>
        private PerFileSettings default_track_settings()
        {
            var settings = PerFile.FirstOrDefault(p => p.FileName == DEFAULT_TRACK_NAME);
            if (settings == null)
            {
                settings = new PerFileSettings() { FileName = DEFAULT_TRACK_NAME };
                PerFile.Add(settings);
            }
            return settings;
        }

        public PerFileSettings settings_for_file(string filename)
        {
            // filename and every stored FileName must be non-null, since ToLower is called on
            // both; "Track.SL2" finds an entry stored as "track.sl2".
            var settings = PerFile.FirstOrDefault(p => p.FileName.ToLower() == filename.ToLower());
            if (settings == null)
            {
                // On a miss, the first call for "A.sl2" in an empty list adds two entries: the
                // default entry and a copy of it named "a.sl2".
                settings = default_track_settings().Clone() as PerFileSettings;
                settings.FileName = filename.ToLower();
                PerFile.Add(settings);
            }
            return settings;
        }

        public void set_settings_for_file(PerFileSettings settings)
        {
            // Only the first case-insensitive match is removed, and the new object is appended
            // with the casing of FileName as given.
            var existing_settings = PerFile.FirstOrDefault(p => p.FileName.ToLower() == settings.FileName.ToLower());
            if (existing_settings != null)
            {
                PerFile.Remove(existing_settings);
            }
            PerFile.Add(settings);
        }
    }
}
