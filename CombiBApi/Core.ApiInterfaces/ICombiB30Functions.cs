/*
 * Operations on a connected CombiB 30 outside factory mode: master PIN, lock and factory state,
 * loading and export of audit data, and disconnect. Most accept a CancellationToken. SendMasterPin
 * reports success as a bool, and LoadLockState and GetFactoryState return an ITaskResult.
 */
using System.Threading;

namespace Core.ApiInterfaces
{
    public interface ICombiB30Functions 
    {
        bool SendMasterPin(CancellationToken cancellationToken);

        void ImportEncryptedAuditFile(string filePath);
     
        /// <summary>
        /// The format selects Xml, Txt or Encrypted output; the enum's aliases map onto these three
        /// values.
        /// </summary>
        void ExportAudit(string filePath, AuditFileFormat auditFileFormat);
   
        ITaskResult LoadLockState(System.Threading.CancellationToken cancellationToken);

        ITaskResult GetFactoryState(DeviceType device, System.Threading.CancellationToken cancellationToken);

        void SendDisconnectCommand(System.Threading.CancellationToken cancellationToken);
        void LoadAuditHeader(CancellationToken cancellationToken);
        void LoadAuditEntries(System.ComponentModel.ProgressChangedEventHandler progressChangedEventHandler, System.Threading.CancellationToken cancellationToken);
    }
}
