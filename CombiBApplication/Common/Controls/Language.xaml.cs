/*
 * Offers English and German and preselects the one whose two-letter code matches
 * TranslationManager.CurrentLanguage. OK sets that language, which raises LanguageChanged only
 * when it differs, and then removes this control from the message region.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.UserInterface;
using Microsoft.Practices.Prism.Regions;
using Symelor.Safelock.Globalization;

namespace Common.Controls
{
    /// <summary>
    /// Lets the user pick one of the languages of the program's texts (English, German).
    /// </summary>
    public partial class Language : UserControl
    {
        private readonly IRegionManager _regionManager;

        public Language(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            InitializeComponent();

            var resourceLanguages = new[] { new CultureInfo("en"), new CultureInfo("de") };
            languages.ItemsSource = resourceLanguages;
            // A current language of neither kind, such as French "fr", gives null and nothing is
            // preselected. A regional culture such as de-AT still matches "de".
            languages.SelectedItem = resourceLanguages.FirstOrDefault(
                language => language.TwoLetterISOLanguageName == TranslationManager.CurrentLanguage.TwoLetterISOLanguageName);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK keeps the language and only closes.
            if (languages.SelectedItem != null)
            {
                TranslationManager.CurrentLanguage = (CultureInfo)languages.SelectedItem;
            }
            _regionManager.Regions[RegionNames.MessageRegion].Deactivate(this);
        }
    }
}
