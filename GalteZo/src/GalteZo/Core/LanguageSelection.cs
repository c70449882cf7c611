using System.Globalization;
using GalteZo.UserSettings;

namespace GalteZo.Core
{
    /// <summary>
    /// The user's language, kept in the Language setting, and the culture it stands for.
    /// </summary>
    public static class LanguageSelection
    {
        public static eLanguage SelectedLanguage
        {
            get { return UserSettingsSerializer.Language; }
            set { UserSettingsSerializer.Language = value; }
        }

        /// <summary>
        /// Default follows the system (null culture: the thread's UI culture).
        /// </summary>
        public static CultureInfo CultureForLanguage(eLanguage language)
        {
            switch (language)
            {
                case eLanguage.English: return new CultureInfo("en");
                case eLanguage.Nederlands: return new CultureInfo("nl");
                case eLanguage.Deutsch: return new CultureInfo("de");
                case eLanguage.Francais: return new CultureInfo("fr");
                default: return null;
            }
        }
    }
}
