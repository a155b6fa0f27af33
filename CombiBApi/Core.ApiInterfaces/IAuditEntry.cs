/*
 * One audit record, and IAuditSettings.AddAuditEntry takes these same five values.
 */
using System;

namespace Core.ApiInterfaces
{
    public interface IAuditEntry
    {
        int UserId { get; set; }

        DateTime DateTime { get; set; }

        string RelativeDateTime { get; set;}

        AuditEvent Event { get; set; }

        string Payload { get; set; }
    }
}
