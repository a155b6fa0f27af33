/*
 * Supplies a view with a translated tab title, a visibility value and two settings objects taken
 * from the CombiB API service at construction. Setting Visibility raises a change notification.
 * When the translation language changes, a change is raised for the title so that the shown text
 * can update.
 */
using System.Windows;
using Common.UIServiceInterfaces;
using Core.ApiInterfaces;
using Microsoft.Practices.Prism.ViewModel;
using Symelor.Safelock.Globalization;

namespace Module.CB30Standard.ViewModels
{
    public class SettingsViewModel : NotificationObject
    {
        private readonly ICombiBApiService _combiBApiService;

        private Visibility _visibility;

        public ICombiB30Settings CombiB30Settings { get; set; }

        public IApplicationSettings ApplicationSettings { get; private set; }

        /// <summary>
        /// The title is looked up under the "TabTdCw" key on every read, so it has no backing
        /// field.
        /// </summary>
        public string ViewName { get { return TranslationManager.Translate("TabTdCw"); } }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                // The notification is raised on every set, even when the value has not changed.
                RaisePropertyChanged(() => Visibility);
            }
        }


        public SettingsViewModel(ICombiBApiService combiBApiService)
        {
            _combiBApiService = combiBApiService;
            // The settings reference is taken once here, and this class does not call
            // GetCombiB30Settings again.
            CombiB30Settings = _combiBApiService.CombiBApi.GetCombiB30Settings();
            ApplicationSettings = _combiBApiService.CombiBApi.ApplicationSettings;
            TranslationManager.LanguageChanged += TranslationLanguageChanged;
        }

        #region Translation

        private void TranslationLanguageChanged(object sender, EventArgs<System.Globalization.CultureInfo> e)
        {
            // The title is the only member here that reads a translation, so it is the only one
            // re-announced.
            RaisePropertyChanged(() => ViewName);
        }

        #endregion
    }
}
