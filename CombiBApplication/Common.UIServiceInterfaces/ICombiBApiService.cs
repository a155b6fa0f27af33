/*
 * Gives the UI the shared API object, an audit-import flag, a programming-mode cancel event and
 * connection cancelling.
 */
using System;
using Core.ApiInterfaces;

namespace Common.UIServiceInterfaces
{
    public interface ICombiBApiService
    {
        ICombiBApi CombiBApi { get; }

        bool IsOnlyAuditImport { get; set; }

        event EventHandler CancelProgMode;

        void CancelConnection();
    }
}
