/*
 * Represents one user code entry of the lock settings: its state, pending delete and disable
 * marks, and a PIN entered twice. Setters raise change notifications. Delete and Disable exclude
 * each other, and when the entry is linked to a CombiB30Settings in dual mode, setting either to
 * true at a user count of 2 is refused with a message box. Delete, Disable and PinConfirmed mark
 * HasChanges. The IDataErrorInfo indexer checks the PIN length and that its first two characters
 * equal UserId as two digits.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.Serialization;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;
using Microsoft.Practices.Prism.ViewModel;

namespace Core.Settings.Dto
{
    [Serializable]
    public class UserCodeSettings : NotificationObject, IUserCodeSettings, INotifyPropertyChanged, IDataErrorInfo
    {
        #region private Fields

        private UserCodeState _state;
        private bool _delete;
        private bool _disable;
        private string _pin = String.Empty;
        private string _pinConfirmed = String.Empty;

        private int _userId;
        private bool _hasChanges;

        #endregion
        
        #region Properties

        /// <summary>
        /// Set by the owning CombiB30Settings when it creates the entry. It stays null for entries
        /// built elsewhere, and then the dual mode checks in Delete and Disable are skipped.
        /// </summary>
        public CombiB30Settings CB30Settings { get; set; }

        public bool OfflineMode { get; set; }

        #endregion

        #region Constructors

        public UserCodeSettings()
        {
            OfflineMode = false;
            CB30Settings = null;
        }

        #endregion
        
        #region properties
        
        public int UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                RaisePropertyChanged(() => UserId);
            }
        }

        public UserCodeState State
        {
            get { return _state; }
            set
            {
                _state = value;

                // Writing the backing field bypasses the Disable setter, so becoming DISABLED sets
                // the mark without the dual mode check, without HasChanges and without clearing
                // Delete.
                if (_state == UserCodeState.DISABLED)
                {
                    _disable = true;
                    RaisePropertyChanged(() => Disable);
                }

                RaisePropertyChanged(() => State);
            }
        }

        public string StateString
        {
            get { return TranslationManager.Translate(_state.ToString()); }
        }

        public bool Delete
        {
            get { return _delete; }
            set
            {
                if (value != _delete)
                {
                    // Only a change to true is checked. Example: in dual mode with UserCount() at
                    // 2, setting Delete to true shows the message and leaves the mark false, while
                    // clearing it is always allowed.
                    if (CB30Settings != null && CB30Settings.DualMode && CB30Settings.UserCount() == 2 && value)
                    {
                        string message = TranslationManager.Translate("ErrorDualModeDeleteUser");
                        System.Windows.Forms.MessageBox.Show(message);
                    }
                    else
                    {
                        _delete = value;
                        HasChanges = true;

                        RaisePropertyChanged(() => Delete);

                        // This is the mutual exclusion with Disable. Disable's setter clears
                        // Delete only when given true, so passing false here cannot loop back.
                        if (value) Disable = false;
                    }
                }
            }
        }

        public bool Disable
        {
            get { return _disable; }
            set
            {
                if (value != _disable)
                {
                    if (CB30Settings != null && CB30Settings.DualMode && CB30Settings.UserCount() == 2 && value)
                    {
                        string message = TranslationManager.Translate("ErrorDualModeDeleteUser");
                        System.Windows.Forms.MessageBox.Show(message);
                    }
                    else
                    {
                        _disable = value;
                        HasChanges = true;

                        RaisePropertyChanged(() => Disable);

                        if(value) Delete = false;
                    }
                }
            }
        }

        /// <summary>
        /// Get / Set user code for first time.
        /// </summary>
        public string Pin
        {
            get { return _pin; }
            set
            {
                // Unlike PinConfirmed, a PIN change alone does not set HasChanges.
                if (value != _pin)
                {
                    _pin = value;
                    RaisePropertyChanged(() => Pin);
                }
            }
        }

        /// <summary>
        /// This can be thought of as another validation check for Pin
        /// </summary>
        public string PinConfirmed
        {
            get { return _pinConfirmed; }
            set
            {
                // The message appears only once more than 7 characters are typed and they differ
                // from Pin, yet the value is still stored below. With Pin 01234567, 0123456 shows
                // nothing and 01234568 shows the message.
                if (value.Length > 7 && _pin != value)
                {
                    string errorMsg = TranslationManager.Translate("PinConfirmationDoesNotMatchWithPin");
                    System.Windows.Forms.MessageBox.Show(errorMsg);
                }

                if (_pinConfirmed != value)
                {
                    _pinConfirmed = value;
                    HasChanges = true;

                    RaisePropertyChanged(() => PinConfirmed);
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            private set
            {
                _hasChanges = value;
                RaisePropertyChanged(() => HasChanges);
            }
        }

        public bool IsPinEnabled
        {
            get
            {
                // Entries with UserId above 0 can always take a PIN; UserId 0 can only while it is
                // UNRESERVED.
                if (UserId > 0)
                    return true;
                else
                    return _state == UserCodeState.UNRESERVED;
            }
        }

        public bool IsDeleteCheckboxEnabled
        {
            get
            {
                // The two checkboxes share this rule: off for UserId 0, for offline entries and
                // for unreserved entries.
                if (UserId == 0 || OfflineMode || _state == UserCodeState.UNRESERVED)
                    return false;
                else
                    return true;
            }
        }

        public bool IsDisableCheckboxEnabled
        {
            get
            {
                if (UserId == 0 || OfflineMode || _state == UserCodeState.UNRESERVED)
                    return false;
                else
                    return true;
            }
        }
        #endregion properties

        [XmlIgnore]
        public string Error
        {
            get { return null; }
        }

        [XmlIgnore]
        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == "Pin")
                {
                    // Longer than 8 characters is an error; otherwise any PIN of 2 or more
                    // characters must start with UserId padded to two digits. With UserId 5, 0512
                    // passes and 1512 gives UserIdIsWrong. PINs of 0 or 1 characters give no
                    // error.
                    if (Pin != null && Pin.Length > 8)
                    {
                        result = TranslationManager.Translate("PinIsTooLong");
                    }
                    else if (Pin != null && Pin.Length > 1 && Pin.Substring(0, 2) != UserId.ToString("D2"))
                    {
                        result = TranslationManager.Translate("UserIdIsWrong");
                    }
                }
                
                if (name == "PinConfirmed")
                {
                    if (PinConfirmed != null && PinConfirmed.Length > 8)
                    {
                        result = TranslationManager.Translate("PinIsTooLong");
                    }
                    else if (PinConfirmed != null && PinConfirmed.Length > 1 && PinConfirmed.Substring(0, 2) != UserId.ToString("D2"))
                    {
                        result = TranslationManager.Translate("UserIdIsWrong");
                    }
                    else if (Pin != null && !Pin.Equals(PinConfirmed))
                    {
                        result = TranslationManager.Translate("PinConfirmationDoesNotMatchWithPin");
                    }
                }
                return result;
            }
        }
    }
}
