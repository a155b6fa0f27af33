/*
 * Describes one main-menu entry: a translation key, an image and a composite click command, whose
 * text is translated on every read and reported as changed when the language switches.
 */
namespace Common.MainMenu
{
    using System.Windows.Media;

    using Symelor.Safelock.Globalization;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;

    public class MainMenuItemData: NotificationObject
    {
        #region Public Properties

        public string MenuText
        {
            get
            {
                // Nothing is cached, so each read gives the text in the current language.
                return TranslationManager.Translate(TranslationKey);
            }
        }

        public string TranslationKey { get; private set; }

        public ImageSource Image { get; set; }

        public CompositeCommand MenuClickCommand { get; set; }

        #endregion
        #region Constructors

        public MainMenuItemData(string translationKey)
        {
            this.TranslationKey = translationKey;
            // Raising the change makes bindings re-read MenuText after a language switch.
            TranslationManager.LanguageChanged += (s, e) => this.RaisePropertyChanged(() => this.MenuText);
        }

        #endregion
    }
}
