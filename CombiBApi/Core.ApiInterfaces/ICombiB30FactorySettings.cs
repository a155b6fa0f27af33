/*
 * Editable factory values for a device. IDataErrorInfo lets a bound view ask for an error text for
 * each property name. Several members repeat IAnalyzeFactorySettings under other types; for
 * example, ProductionCalendarWeek is a string here.
 */
using System.ComponentModel;

namespace Core.ApiInterfaces
{
    public interface ICombiB30FactorySettings : IDataErrorInfo
    {
        DeviceType Device { get; set; }

        string WsaNumber { get; set; }

        int BgrNumber { get; set; }

        int BgrNumberStart { get; set; }

        long VersionNumber { get; set; }

        string ProductionCalendarWeek { get; set; }

        int ProductionYear { get; set; }

        int SoftwareId { get; set; }

        int VerifierId { get; set; }

        string FactoryState { get; set; }

        int InhibitionFactor { get; set; }

        decimal InhibitionTime { get; set; }

        /// <summary>
        /// LockState is a string here, whereas IApplicationSettings uses the LockState enum.
        /// </summary>
        string LockState { get; set; }

        bool CanChangeInitialData { get; set; }

        bool CanApplyInitialData { get; set; }

        /// <summary>
        /// It is get-only, so callers can change the members of the analyze object but cannot
        /// replace the object itself.
        /// </summary>
        IAnalyzeFactorySettings AnalyzeFactorySettings { get;}
     
        /// <summary>
        /// Sets Settings to default values
        /// </summary>
        void ClearSettings();
    }
}
