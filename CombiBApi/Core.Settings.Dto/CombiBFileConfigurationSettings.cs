/*
 * Holds a single bindable flag for the file configuration; its setter stores the value and raises
 * a change notification through the NotificationObject base, so bound views update.
 */
using System.Linq.Expressions;
using Core.ApiInterfaces;
using Microsoft.Practices.Prism.ViewModel;

namespace Core.Settings.Dto
{
    public class CombiBFileConfigurationSettings : NotificationObject, ICombiBFileConfigurationSettings
    {
        #region private Fields

        private bool _isFactoryModeEnabled;

        #endregion

        #region Properties

        public bool IsFactoryModeEnabled
        {
            get { return _isFactoryModeEnabled; }
            set
            {
                _isFactoryModeEnabled = value;
                RaisePropertyChanged(() => IsFactoryModeEnabled);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing to set up, so the flag starts as false.
        /// </summary>
        public CombiBFileConfigurationSettings()
        {
        }

        #endregion
    } 
}
