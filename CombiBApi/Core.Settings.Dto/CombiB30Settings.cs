/*
 * Holds the editable lock settings as a bindable object: each setter stores its value and raises a
 * change notification, and TimeDelay and ConfirmationWindow also set a Has...Changes flag when the
 * value really changes. The IDataErrorInfo indexer checks value ranges and the entry with UserId
 * 1. The object owns the list of user code entries, and each entry gets a back reference so its
 * Delete and Disable setters can call UserCount. WriteXml stores each readable, writable,
 * non-ignored property as an element, and ReadXml sets properties back by element name, applying
 * the Has... flags last.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Core.Settings.Dto
{
    public class CombiB30Settings : NotificationObject, ICombiB30Settings, INotifyPropertyChanged, IDataErrorInfo,
        IXmlSerializable
    {
        #region private Fields

        private DateTime _systemDateTime;
        private bool _dualMode;
        private bool _synchronizeWithPcDateTime;
        private DateTime _currentSystemDateTime;
        private Int32 _confirmationWindow;
        private int _timeDelay;
        private ExternalInputType _externalInputType;
        private bool _silentAlarm;
        /// <summary>
        /// Readonly and exposed without a setter, so the list instance is never replaced and the
        /// ListChanged handler attached in the constructor stays attached for the object's life;
        /// InitializeOfflineModeSettings refills it with Clear instead.
        /// </summary>
        private readonly BindingList<IUserCodeSettings> _userCodeSettings = new BindingList<IUserCodeSettings>();

        private readonly IAuditSettings _auditSettings = new AuditSettings();

        private int _numberOfAuditEntries;
        private int _numberOfSecureAuditEntries;
        private bool _settingsDisabled;
        private long _lockFirmwareVersion;
        private bool _managerIsAvailable;
        private bool _managerCanAdjustTimeDelay;
        private bool _managerCanAdjustDualCode;

        #endregion

        #region Properties

        public DateTime SystemDateTime
        {
            get { return _systemDateTime; }
            set
            {
                _systemDateTime = value;
                RaisePropertyChanged(() => SystemDateTime);
            }
        }

        public DateTime CurrentSystemDateTime
        {
            get { return _currentSystemDateTime; }
            set
            {
                _currentSystemDateTime = value;
                RaisePropertyChanged(() => CurrentSystemDateTime);
            }
        }

        public bool SynchronizeWithPcDateTime
        {
            get { return _synchronizeWithPcDateTime; }
            set
            {
                _synchronizeWithPcDateTime = value;
                RaisePropertyChanged(() => SynchronizeWithPcDateTime);
            }
        }

        /// <summary>
        /// Both flags are set to true by the TimeDelay and ConfirmationWindow setters and are never
        /// reset in this class. They are public read/write properties, so WriteXml writes them and
        /// ReadXml restores them.
        /// </summary>
        public bool HasConfirmationWindowChanges { get; set; }
        public bool HasTimeDelayChanges { get; set; }

        public long LockFirmwareVersion
        {
            get { return _lockFirmwareVersion; }
            set
            {
                _lockFirmwareVersion = value;
                RaisePropertyChanged(() => LockFirmwareVersion);
            }
        }

        public int TimeDelay
        {
            get { return _timeDelay; }
            set
            {
                // Assigning the current value does nothing: 5 to 5 neither marks a change nor
                // notifies, while 5 to 6 sets HasTimeDelayChanges. The setter does no range check;
                // the 0 to 99 limit only produces a validation message through the indexer.
                if (_timeDelay != value)
                {
                    _timeDelay = value;
                    HasTimeDelayChanges = true;
                    RaisePropertyChanged(() => TimeDelay);
                }
            }
        }

        public Int32 ConfirmationWindow
        {
            get { return _confirmationWindow; }
            set
            {
                if (_confirmationWindow != value)
                {
                    _confirmationWindow = value;
                    HasConfirmationWindowChanges = true;
                    RaisePropertyChanged(() => ConfirmationWindow);
                }
            }
        }

        public ExternalInputType ExternalInputType
        {
            get { return _externalInputType; }
            set
            {
                _externalInputType = value;
                RaisePropertyChanged(() => ExternalInputType);
            }
        }

        public bool SilentAlarm
        {
            get { return _silentAlarm; }
            set
            {
                _silentAlarm = value;
                RaisePropertyChanged(() => SilentAlarm);
            }
        }

        public bool ManagerIsAvailable
        {
            get { return _managerIsAvailable; }
            set
            {
                _managerIsAvailable = value;

                RaisePropertyChanged(() => ManagerIsAvailable);

                // Losing the manager also clears both manager permissions through their setters,
                // so each raises its own notification after the one for ManagerIsAvailable.
                if (!_managerIsAvailable)
                {
                    ManagerCanAdjustDualCode = false;
                    ManagerCanAdjustTimeDelay = false;
                }
            }
        }

        public bool ManagerCanAdjustTimeDelay
        {
            get { return _managerCanAdjustTimeDelay; }
            set
            {
                _managerCanAdjustTimeDelay = value;
                RaisePropertyChanged(() => ManagerCanAdjustTimeDelay);
            }
        }

        public bool ManagerCanAdjustDualCode
        {
            get { return _managerCanAdjustDualCode; }
            set
            {
                _managerCanAdjustDualCode = value;
                RaisePropertyChanged(() => ManagerCanAdjustDualCode);
            }
        }

        /// <summary>
        /// XmlIgnore keeps this out of WriteXml, but ReadXml does not check the attribute, so a
        /// matching element would still be applied.
        /// </summary>
        [XmlIgnore]
        public int NumberOfAuditEntries
        {
            get { return _numberOfAuditEntries; }
            set
            {
                _numberOfAuditEntries = value;
                RaisePropertyChanged(() => NumberOfAuditEntries);
            }
        }

        [XmlIgnore]
        public int NumberOfSecureAuditEntries
        {
            get { return _numberOfSecureAuditEntries; }
            set
            {
                _numberOfSecureAuditEntries = value;
                RaisePropertyChanged(() => NumberOfSecureAuditEntries);
            }
        }

        [XmlIgnore]
        public BindingList<IUserCodeSettings> UserCodeSettings
        {
            get { return _userCodeSettings; }
        }

        public bool DualMode
        {
            get { return _dualMode; }
            set
            {
                _dualMode = value;
                RaisePropertyChanged(() => DualMode);
            }
        }

        [XmlIgnore]
        public IAuditSettings AuditSettings
        {
            get { return _auditSettings; }
        }

        [XmlIgnore]
        public string Error
        {
            get { return null; }
        }

        #endregion

        #region Constructors
        public CombiB30Settings()
        {
            AttachUserCodeSettingsListChangedEvent();
        }

        private void AttachUserCodeSettingsListChangedEvent()
        {
            /* Notify UI when master code is available, when item is added */
            this.UserCodeSettings.ListChanged +=
                ((s, e) =>
                {
                    // BindingList raises ItemChanged for entries that notify property changes, so
                    // this runs both when an entry is added at index 1 and when the entry at index
                    // 1 changes; other indexes, and the Reset with index -1 that Clear raises, are
                    // ignored.
                    if (e.NewIndex == 1)
                    {
                        var blSettings = s as BindingList<IUserCodeSettings>;
                        if (blSettings != null)
                        {
                            // Re-raising ManagerIsAvailable makes bound views query the indexer
                            // again for that name. Pin == PinConfirmed also holds for two empty
                            // strings, so a freshly added entry with UserId 1 already passes.
                            if (blSettings.Where(c => c.UserId == 1 && c.Pin == c.PinConfirmed).Count() == 1)
                            {
                                RaisePropertyChanged(() => ManagerIsAvailable);
                            }
                        }
                    }
                });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Count of users
        /// </summary>
        /// <returns></returns>
        public int UserCount()
        {
            // An entry counts once if its PIN is non-empty and equals its confirmation, or
            // otherwise if its pending marks leave it active: a RESERVED entry not marked Delete
            // or Disable, or a DISABLED entry whose Disable mark was cleared while that checkbox
            // is enabled. Example: a reserved entry with an empty PIN and no marks counts, and
            // marking it Delete drops it. UserCodeSettings uses this count to refuse delete or
            // disable at 2 in dual mode.
            int userCount = 0;

            foreach (var code in UserCodeSettings)
            {
                if (code.Pin.Length > 0 && code.Pin == code.PinConfirmed)
                {
                    userCount++;
                }
                else if ((code.State == UserCodeState.RESERVED && !code.Delete && !code.Disable) ||
                         (code.State == UserCodeState.DISABLED && !code.Disable && code.IsDisableCheckboxEnabled) ||
                         (code.State == UserCodeState.UNRESERVED && !code.Delete && code.IsDeleteCheckboxEnabled))
                {
                    userCount++;
                }

            }
            return userCount;
        }

        [XmlIgnore]
        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == "TimeDelay")
                {
                    // Bounds are inclusive: 0 and 99 pass, and -1 or 100 give the message;
                    // ConfirmationWindow below works the same way with 0 to 19. Names not handled
                    // here return null, meaning no error.
                    if (TimeDelay < 0 || TimeDelay > 99)
                    {
                        result = TranslationManager.Translate("TimeDelayValidationMessage");
                    }
                }
                else if (name == "ConfirmationWindow")
                {
                    if (ConfirmationWindow < 0 || ConfirmationWindow > 19)
                    {
                        result = TranslationManager.Translate("ConfirmationWindowValidationMessage");
                    }

                }
                else if (name == "ManagerIsAvailable")
                {
                    IUserCodeSettings managerCodeSettings =
                        UserCodeSettings.Where(code => code.UserId == 1).FirstOrDefault();

                    // An error needs the manager flag on, an entry with UserId 1, and that entry
                    // unreserved or marked Delete. The message is then withdrawn if the entry
                    // holds a matching 8-character PIN and is not marked Delete, so an unreserved
                    // manager with a newly confirmed PIN passes.
                    if (managerCodeSettings != null && ManagerIsAvailable && (managerCodeSettings.State == UserCodeState.UNRESERVED || managerCodeSettings.Delete))
                    {
                        result = TranslationManager.Translate("ManagerDoesNotExist");

                        if (managerCodeSettings != null &&
                            managerCodeSettings.Pin == managerCodeSettings.PinConfirmed &&
                            managerCodeSettings.Pin.Length == 8 &&
                            managerCodeSettings.Delete == false)
                        {
                            result = null;
                        }
                    }
                }
                return result;
            }
        }
        #endregion

        public void AddUserCodeSetting(int userId, UserCodeState userCodeState)
        {
            // Invoke runs the add on the application's dispatcher thread and waits for it.
            // ListChanged handlers and bound views therefore see the change on that thread, and
            // the entry is present when this method returns.
            System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(() =>
                {
                    this.UserCodeSettings.Add(
                        new UserCodeSettings
                            {
                                State = userCodeState,
                                UserId = userId,
                                CB30Settings = this
                            }
                        );
                })
            );
        }

        public void InitializeOfflineModeSettings()
        {
            LockFirmwareVersion = 2;

            this.UserCodeSettings.Clear();

            // Create empty user slots for all 31 users.
            for (int i = 0; i < 31; i++)
            {
                // Builds 32 entries, UserIds 0 to 30 in order and then 95, so UserId 1 lands at
                // index 1, where the ListChanged handler looks. OfflineMode turns off the delete
                // and disable checkboxes of every entry.
                this.UserCodeSettings.Add(new UserCodeSettings { UserId = i, OfflineMode = true, CB30Settings = this });
            }
            this.UserCodeSettings.Add(new UserCodeSettings { UserId = 95, OfflineMode = true, CB30Settings = this });
        }

        #region XML Serialization / Deserialization

        public void WriteXml(XmlWriter writer)
        {
            // GetProperties also returns the indexer; it carries XmlIgnore, so it is skipped
            // before GetValue could be called without index arguments.
            var properties = GetType().GetProperties();
            foreach (var p in properties)
            {
                if (p.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Count() > 0)
                {
                    continue;
                }

                // Properties without a setter, such as UserCodeSettings, AuditSettings and Error,
                // are skipped, and so are null values.
                if (p.CanRead && p.CanWrite && p.GetValue(this, null) != null)
                {
                    if (p.PropertyType != typeof(DateTime))
                    {
                        // Other values use ToString, so booleans become True or False and enums
                        // their member name, which the type converters in ReadXml read back.
                        writer.WriteElementString(p.Name, p.GetValue(this, null).ToString());
                    }
                    else
                    {
                        // Dates are written as UTC in the universal sortable pattern ending in Z,
                        // and ReadXml converts them back to local time.
                        writer.WriteElementString(p.Name, ((DateTime)p.GetValue(this, null)).ToUniversalTime().ToString("u"));
                    }
                }
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var element = XElement.Load(reader);

            // OrderBy on a bool key is stable and puts false first, so elements whose names start
            // with Has follow all the others in document order. This keeps a later TimeDelay or
            // ConfirmationWindow element from overwriting the stored Has...Changes value with
            // true.
            foreach (var item in element.Elements().OrderBy(e => e.Name.LocalName.StartsWith("Has")))
            {
                // The name is matched through ToString, which includes any namespace in braces, so
                // namespaced elements, unknown names and properties without a setter are skipped
                // silently.
                var p = GetType().GetProperty(item.Name.ToString());
                if (p != null && p.CanWrite && p.PropertyType != null)
                {
                    if (p.PropertyType == typeof(DateTime))
                    {
                        p.SetValue(this, DateTime.Parse(item.Value).ToLocalTime(), null);
                    }
                    else
                    {
                        // Conversion uses the invariant culture for the property's type; text the
                        // converter cannot parse throws, and properties set before that point keep
                        // their new values.
                        object parsedItemValue = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(item.Value);
                        p.SetValue(this, parsedItemValue, null);
                    }
                }
            }

        }
        #endregion
    }
}
