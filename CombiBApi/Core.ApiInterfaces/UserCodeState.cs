/*
 * User code states stored as character codes.
 */
namespace Core.ApiInterfaces
{
    public enum UserCodeState
    {
        Active = 'I',
        Disabled = 'J',
        Deleted = 'K',
        /// <summary>
        /// Delete, UNRESERVED and Deleted share 'K', so ToString may return any of these names.
        /// </summary>
        Delete = Deleted,
        UNRESERVED = Deleted,
        RESERVED = Active,
        DISABLED = Disabled
    }
}
