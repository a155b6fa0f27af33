/*
 * View model for the options tab. It exposes the CB30 settings and application settings for
 * binding, a translated tab title that is refreshed on language change, and a Visibility property
 * for showing or hiding the tab.
 */
namespace Module.CB30Standard.ViewModels
{
    using System.Windows;

    using Common.UIServiceInterfaces;

    using Core.ApiInterfaces;

    using Symelor.Safelock.Globalization;

    using Microsoft.Practices.Prism.ViewModel;
    
    public class OptionViewModel : NotificationObject
    {
        /// <summary>
        /// Reference to the CombiB API service
        /// </summary>
        private readonly ICombiBApiService _combiBApiService;


        #region public properties

        /// <summary>
        /// Fetched once in the constructor. The options view reads it to check dual mode against
        /// the user count.
        /// </summary>
        public ICombiB30Settings CombiB30Settings { get; set; }

        public IApplicationSettings ApplicationSettings { get; private set; }

        #endregion

        public string ViewName
        {
            get { return "TabOptions".Translate(); }
        }

        private Visibility _visibility;

        /// <summary>
        /// Defaults to Visible, the first Visibility value.
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
            }
        }

        public OptionViewModel(ICombiBApiService combiBApiService)
        {
            _combiBApiService = combiBApiService;

            CombiB30Settings = _combiBApiService.CombiBApi.GetCombiB30Settings();
            ApplicationSettings = _combiBApiService.CombiBApi.ApplicationSettings;

            // Refreshes the tab title after each language switch.
            TranslationManager.LanguageChanged +=
              (s, e) => RaisePropertyChanged(() => ViewName);
        }        
    }
}
