/*
 * Collects the data read out of a lock: identifying numbers, production week and year, readout
 * time, opening counter, configuration text, and two observable lists for audit entries and
 * title/value configuration pairs. Scalar setters notify on change. The lists are fixed references
 * that only grow through AddAuditEntry and AddSettingsConfiguration. Those methods, and the
 * list-clearing part of Clear, run on the WPF application dispatcher so collection change events
 * reach bound views on the UI thread. DateOfManufacture is derived from week and year, and both of
 * those setters also announce it.
 */
namespace Core.Settings.Dto
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Xml.Serialization;
    using ApiInterfaces;
    using Microsoft.Practices.Prism.ViewModel;

    public class AuditSettings : NotificationObject, IAuditSettings
    {
        #region Fields

        /// <summary>
        /// Created once and never replaced, so bindings keep the same instance. Its contents change
        /// only through the add and clear methods below.
        /// </summary>
        private readonly ObservableCollection<IAuditEntry> _auditEntries = new ObservableCollection<IAuditEntry>();

        private readonly ObservableCollection<KeyValuePair<string, string>> _lockConfigurations = new ObservableCollection<KeyValuePair<string, string>>();

        private long _wsaNumber;

        private string _lockSerialNumber;

        private int _productionYear;

        private int _bgrNumber;

        private int _productionCalendarWeek;

        private int _softwareId;

        private DateTime _readOutDateTime;

        private int _openingCounter;

        private string _bdeSerialNumber;

        private string _lockConfiguration;
        #endregion

        #region Properties

        /// <summary>
        /// XmlSerializer skips this list, so audit entries are neither written nor read back when
        /// the settings are serialized as XML. LockConfigurations carries no such attribute.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<IAuditEntry> AuditEntries
        {
            get
            {
                return _auditEntries;
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> LockConfigurations
        {
            get
            {
                return _lockConfigurations;
            }
        }

        public long WsaNumber
        {
            get
            {
                return _wsaNumber;
            }
            set
            {
                _wsaNumber = value;
                RaisePropertyChanged(() => WsaNumber);
            }
        }

        public int ProductionYear
        {
            get
            {
                return _productionYear;
            }
            set
            {
                _productionYear = value;
                RaisePropertyChanged(() => ProductionYear);
                // DateOfManufacture is built from this value, so it is announced as well. The
                // calendar week setter does the same.
                RaisePropertyChanged(() => DateOfManufacture);
            }
        }

        public int BgrNumber
        {
            get
            {
                return _bgrNumber;
            }
            set
            {
                _bgrNumber = value;
                RaisePropertyChanged(() => BgrNumber);
            }
        }

        public string LockSerialNumber
        {
            get
            {
                return _lockSerialNumber;
            }
            set
            {
                _lockSerialNumber = value;
                RaisePropertyChanged(() => LockSerialNumber);
            }
        }

        public int ProductionCalendarWeek
        {
            get
            {
                return _productionCalendarWeek;
            }
            set
            {
                _productionCalendarWeek = value;
                RaisePropertyChanged(() => ProductionCalendarWeek);
                RaisePropertyChanged(() => DateOfManufacture);
            }
        }

        public int SoftwareId
        {
            get
            {
                return _softwareId;
            }
            set
            {
                _softwareId = value;
                RaisePropertyChanged(() => SoftwareId);
            }
        }

        public DateTime ReadOutDateTime
        {
            get
            {
                return _readOutDateTime;
            }
            set
            {
                _readOutDateTime = value;
                RaisePropertyChanged(() => ReadOutDateTime);
            }
        }

        public int OpeningCounter
        {
            get
            {
                return _openingCounter;
            }
            set
            {
                _openingCounter = value;
                RaisePropertyChanged(() => OpeningCounter);
            }
        }

        public string BdeSerialNumber
        {
            get
            {
                return _bdeSerialNumber;
            }
            set
            {
                _bdeSerialNumber = value;
                RaisePropertyChanged(() => BdeSerialNumber);
            }
        }

        public string LockConfiguration
        {
            get
            {
                return _lockConfiguration;
            }
            set
            {
                _lockConfiguration = value;
                RaisePropertyChanged(() => LockConfiguration);
            }
        }

        public string DateOfManufacture
        {
            get
            {
                // The stored year is an offset added to 2013. For example, week 12 and
                // ProductionYear 7 give "12 / 2020", and the zeros left by Clear give "0 / 2013".
                return string.Format("{0} / {1}", ProductionCalendarWeek, ProductionYear + 2013);
            }
        }

        #endregion

        #region Implementation of IAuditSettings

        /// <summary>
        /// Dispatcher.Invoke runs the add synchronously on the UI thread, so the caller blocks
        /// until the entry is in the list. It depends on Application.Current, which means a running
        /// WPF Application is needed.
        /// </summary>
        public void AddAuditEntry(int userId, DateTime dateTime, string relativeDateTime, AuditEvent auditEvent, string payload)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                AuditEntries.Add(new AuditEntry
                {
                    UserId = userId,
                    DateTime = dateTime,
                    RelativeDateTime = relativeDateTime,
                    Event = auditEvent,
                    Payload = payload
                });
            }));
        }

        /// <summary>
        /// Pairs are appended in call order. A repeated title becomes a second entry rather than
        /// replacing the first.
        /// </summary>
        public void AddSettingsConfiguration(string title, string entryValue)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => LockConfigurations.Add(new KeyValuePair<string, string>(title, entryValue))));
        }

        /// <summary>
        /// The scalars are reset on the calling thread through their setters, so each one notifies.
        /// LockSerialNumber, BdeSerialNumber and OpeningCounter are not reset.
        /// </summary>
        public void Clear()
        {
            WsaNumber = 0;
            ProductionYear = 0;
            BgrNumber = 0;
            ProductionCalendarWeek = 0;
            SoftwareId = 0;
            // default(DateTime) is DateTime.MinValue.
            ReadOutDateTime = default(DateTime);
            LockConfiguration = string.Empty;

            // Both lists are cleared inside the dispatcher call, so views bound to them receive
            // the reset on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                LockConfigurations.Clear();
                AuditEntries.Clear();
            }));
        }

        #endregion
    }
}
