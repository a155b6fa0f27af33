/*
 * Plain holder of three independent boolean flags, each defaulting to false.
 */
namespace Connection.Dto
{
    public class AuthorizationDto
    {
        public bool ManagerCanAdjustDualCode { get; set; }
        public bool ManagerCanChangeTimeDelay { get; set; }
        public bool ManagerIsAvailable { get; set; }

    }
}
