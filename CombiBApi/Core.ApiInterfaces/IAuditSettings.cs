/*
 * Audit data for one lock: the entry list, title/value configuration pairs, and header values such
 * as serial numbers, production data and the opening counter. Both collections are get-only
 * observables, so the instances stay fixed while their contents change and bound views are
 * notified.
 */
using System;
using System.Collections.Generic;

namespace Core.ApiInterfaces
{
    public interface IAuditSettings
    {
        System.Collections.ObjectModel.ObservableCollection<IAuditEntry> AuditEntries { get; }

        System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, string>> LockConfigurations { get; }

        /// <summary>
        /// WsaNumber is a long here but a string in both factory settings interfaces.
        /// </summary>
        long WsaNumber { get; set; }

        int ProductionYear { get; set; }

        int BgrNumber { get; set; }

        string LockSerialNumber { get; set; }

        int ProductionCalendarWeek { get; set; }

        int SoftwareId { get; set; }

        DateTime ReadOutDateTime { get; set; }

        /// <summary>
        /// DateOfManufacture has no setter, unlike the production year and week beside it.
        /// </summary>
        string DateOfManufacture { get; }

        int OpeningCounter { get; set; }
        
        string BdeSerialNumber { get; set; }

        string LockConfiguration
        {
            get;
            set;
        }

        void AddAuditEntry(int userId, System.DateTime dateTime, string relativeDateTime, AuditEvent auditEvent, string payload);
        /// <summary>
        /// This adds one title/value pair to LockConfigurations.
        /// </summary>
        void AddSettingsConfiguration(string title, string entryValue);
        void Clear();
    }
}
