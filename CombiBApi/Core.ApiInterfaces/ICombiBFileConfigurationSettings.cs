/*
 * A single settable flag that tells whether factory mode is enabled.
 */
namespace Core.ApiInterfaces
{
    public interface ICombiBFileConfigurationSettings
    {
        bool IsFactoryModeEnabled { get; set; }
    }
}
