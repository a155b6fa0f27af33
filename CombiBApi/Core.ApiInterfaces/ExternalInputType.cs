/*
 * Modes of the external input, each stored as a character code.
 */
namespace Core.ApiInterfaces
{
    public enum ExternalInputType
    {
        /// <summary>
        /// Because the values are characters, casting to int gives the character code: for example,
        /// '0' becomes 48.
        /// </summary>
        Inactive = '0',
        RemoteControl = '1',
        RemoteTimeDelay = '2',
        RemoteOverride = '4',
        DuressByOmission = '8',
        Exit = 'F', // 0x46, returned from lock
    }
}
