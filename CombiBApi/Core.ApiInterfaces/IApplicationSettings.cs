/*
 * Application-wide flags plus the current LockState, reached through
 * ICombiBApi.ApplicationSettings; every member can be set.
 */
namespace Core.ApiInterfaces
{
    public interface IApplicationSettings
    {
        bool IsOfflineProgrammingEnabled { get; set; }
        LockState LockState { get; set; }
        bool IsOnlyAuditModeEnabled { get; set; }
        bool CanEditStandardTabs { get; set; }
        bool IsLockAvailable { get; set; }
    }
}
