/*
 * Holds application-wide flags. CanEditStandardTabs and IsLockAvailable raise change
 * notifications. The offline programming, lock state and audit-only auto-properties change without
 * notifying, so a bound view sees a new value only when it reads again.
 */
namespace Core.Settings.Dto
{
    using ApiInterfaces;
    using Microsoft.Practices.Prism.ViewModel;

    public class ApplicationSettings : NotificationObject, IApplicationSettings
    {
        #region Fields

        /// <summary>
        /// Starts true, so standard tabs stay editable until something sets this to false.
        /// </summary>
        private bool _canEditStandardTabs = true;

        private bool _isLockAvailable;

        #endregion

        #region Properties

        public bool IsOfflineProgrammingEnabled { get; set; }
        public LockState LockState { get; set; }

        public bool IsOnlyAuditModeEnabled { get; set; }

        public bool CanEditStandardTabs
        {
            get
            {
                return _canEditStandardTabs;
            }
            set
            {
                _canEditStandardTabs = value;
                RaisePropertyChanged(() => CanEditStandardTabs);
            }
        }

        public bool IsLockAvailable
        {
            get
            {
                return _isLockAvailable;
            }
            set
            {
                _isLockAvailable = value;
                RaisePropertyChanged(() => IsLockAvailable);
            }
        }
        #endregion
    }
}
