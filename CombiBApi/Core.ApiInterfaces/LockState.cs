/*
 * Lock states are numbered from 0 in declaration order; for example, Closed is 1.
 */
namespace Core.ApiInterfaces
{
    public enum LockState
    {
        Open,
        Closed,
        OpenedWithKey,
        WaitingForDualCode,
        RemainingAttempts
    }
}
