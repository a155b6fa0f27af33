/*
 * Factory-mode operations on a CombiB 30 lock. Several report progress through a
 * ProgressChangedEventHandler, and some accept a CancellationToken. The void methods return
 * nothing to the caller, while SaveSettings, ExitFactoryMode and GetFactoryState return an
 * ITaskResult with HasError and Message.
 */
using System.ComponentModel;
using System.Threading;

namespace Core.ApiInterfaces
{
    public interface ICombiB30FactoryFunctions 
    {
        void LoadAnalyzeFactorySettings(ProgressChangedEventHandler progressChangedEventHandler);

        void LoadFactorySettings(ProgressChangedEventHandler progressChangedEventHandler);

        ITaskResult SaveSettings(ProgressChangedEventHandler progressChangedEventHandler);

        ITaskResult ExitFactoryMode();

        void ReadInfoFlash(ProgressChangedEventHandler progressChangedEventHandler, System.Threading.CancellationToken cancellationToken);

        void GetLockState(CancellationToken cancellationToken);

        /// <summary>
        /// ICombiB30Functions declares the same signature.
        /// </summary>
        ITaskResult GetFactoryState(DeviceType device, CancellationToken cancellationToken);
    }
}
