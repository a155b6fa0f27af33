/*
 * Device kinds, each stored as a character code.
 */
namespace Core.ApiInterfaces
{
    public enum DeviceType
    {
        Lock = 'B',
        InputUnit = 'A',
        /// <summary>
        /// CombiB30 and Bv30 both equal Lock, so ToString on this value may return any of the three
        /// names.
        /// </summary>
        CombiB30 = Lock,
        Bv30 = Lock,
        CB50 = 'C',
        CB70 = 'D'
    }
}
