using System;
using System.Globalization;
using System.Resources;

namespace Symelor.Safelock.Globalization
{
    /// <summary>
    /// Translates the keys of the program's texts into the current language (resource files Strings.resx and Strings.de.resx).
    /// </summary>
    public static class TranslationManager
    {
        // keys are found in any case: the enum names Disabled and DISABLED are one key
        private static readonly ResourceManager _resourceManager =
            new ResourceManager("CombiBApi.Globalization.Strings", typeof(TranslationManager).Assembly) { IgnoreCase = true };

        private static CultureInfo _currentLanguage = CultureInfo.CurrentUICulture;

        public static event EventHandler<EventArgs<CultureInfo>> LanguageChanged;

        public static CultureInfo CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (Equals(_currentLanguage, value))
                {
                    return;
                }

                _currentLanguage = value;

                var handler = LanguageChanged;
                if (handler != null)
                {
                    handler(null, new EventArgs<CultureInfo>(value));
                }
            }
        }

        /// <summary>
        /// Returns the text of the key in the current language, or the key itself when no text is known.
        /// </summary>
        public static string Translate(this string key)
        {
            return _resourceManager.GetString(key, _currentLanguage) ?? key;
        }
    }
}
