/*
 * Factory values exposed through ICombiB30FactorySettings.AnalyzeFactorySettings and reset by
 * ClearSettings.
 */
namespace Core.ApiInterfaces
{
    public interface IAnalyzeFactorySettings
    {
        DeviceType Device { get; set; }
        string WsaNumber { get; set; }
        int VerifierId { get; set; }
        long VersionNumber { get; set; }
        int SoftwareId { get; set; }
        /// <summary>
        /// This is an int here, while ICombiB30FactorySettings holds the week as a string.
        /// </summary>
        int ProductionCalendarWeek { get; set; }
        int ProductionYear { get; set; }
        int BgrNumber { get; set; }
        string InfoFlash { get; set; }
        string FactoryState { get; set; }
        void ClearSettings();
    }
}
