/*
 * Represents one audit record: user id, timestamp, relative-time text, event kind and payload,
 * each raising a change notification when set. EventDescription is computed from Event on every
 * read. It uses the translated description text of the event when one exists and the plain enum
 * name otherwise.
 */
namespace Core.Settings.Dto
{
    using System;
    using ApiInterfaces;
    using Extensions;
    using Symelor.Safelock.Globalization;
    using Microsoft.Practices.Prism.ViewModel;

    public class AuditEntry : NotificationObject, IAuditEntry
    {
        #region Fields

        private int _userId;

        private DateTime _dateTime;

        /// <summary>
        /// Starts empty rather than null, so a bound text field shows nothing until a value is set.
        /// </summary>
        private string _relativeDateTime = string.Empty;

        private AuditEvent _event;

        private string _payload;
        #endregion

        #region Properties

        public int UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
                RaisePropertyChanged(() => UserId);
            }
        }

        public DateTime DateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
                _dateTime = value;
                RaisePropertyChanged(() => DateTime);
            }
        }

        public string RelativeDateTime
        {
            get
            {
                return _relativeDateTime;
            }
            set
            {
                _relativeDateTime = value;
                RaisePropertyChanged(() => RelativeDateTime);
            }
        }

        public AuditEvent Event
        {
            get
            {
                return _event;
            }
            set
            {
                _event = value;
                RaisePropertyChanged(() => Event);
            }
        }

        /// <summary>
        /// Read-only and derived from _event. The Event setter raises no notification under this
        /// name, so a view only sees new text when it reads the property again.
        /// </summary>
        public string EventDescription
        {
            get
            {
                // If the description is null or empty, the untranslated enum name is returned.
                // Otherwise the description is looked up again and passed to
                // TranslationManager.Translate.
                var description = _event.GetDescription();
                return string.IsNullOrEmpty(description) ? _event.ToString() : TranslationManager.Translate(_event.GetDescription());
            }
        }

        public string Payload
        {
            get
            {
                return _payload;
            }
            set
            {
                _payload = value;
                RaisePropertyChanged(() => Payload);
            }
        }
        #endregion
    }
}
