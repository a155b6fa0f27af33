/*
 * User-editable lock settings: system time, dual mode, time delay, confirmation window, external
 * input, manager rights, audit counts and the user code list. Error and the string indexer mirror
 * IDataErrorInfo members, but this interface does not inherit IDataErrorInfo.
 */
using System;
using System.ComponentModel;

namespace Core.ApiInterfaces
{
    public interface ICombiB30Settings
    {
        /// <summary>
        /// Gets or sets the system date time.
        /// </summary>
        DateTime SystemDateTime { get; set; }

        bool SynchronizeWithPcDateTime { get; set; }
        DateTime CurrentSystemDateTime { get; set; }
        bool DualMode { get; set; }

        int TimeDelay { get; set; }

        /// <summary>
        /// HasTimeDelayChanges is a separately settable flag that sits beside the TimeDelay value
        /// it refers to.
        /// </summary>
        bool HasTimeDelayChanges { get; set; }
        long LockFirmwareVersion { get; set; }
        bool HasConfirmationWindowChanges { get; set; }
        int ConfirmationWindow { get; set; }
        ExternalInputType ExternalInputType { get; set; }
        bool SilentAlarm { get; set; }
        bool ManagerIsAvailable { get; set; }
        bool ManagerCanAdjustTimeDelay { get; set; }
        bool ManagerCanAdjustDualCode { get; set; }
        int NumberOfAuditEntries { get; set; }
        int NumberOfSecureAuditEntries { get; set; }
        /// <summary>
        /// BindingList raises ListChanged when items are added or removed, so a bound grid follows
        /// additions from AddUserCodeSetting.
        /// </summary>
        BindingList<IUserCodeSettings> UserCodeSettings { get; }
        IAuditSettings AuditSettings { get; }
        string Error { get; }
        string this[string name] { get; }

        void AddUserCodeSetting(int userId, UserCodeState userCodeState);

        void InitializeOfflineModeSettings();

        int UserCount();
    }
}
