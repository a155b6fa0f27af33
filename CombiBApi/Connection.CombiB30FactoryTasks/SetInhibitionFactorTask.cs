namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the inhibition factor of the lock as 8 hex chars.
    /// </summary>
    public class SetInhibitionFactorTask : SetFactoryValueTask
    {
        /// <summary>
        /// Always sent to the lock. X8 gives two's complement, so -1 becomes "FFFFFFFF".
        /// </summary>
        public SetInhibitionFactorTask(int inhibitionFactor) : base("Z", inhibitionFactor.ToString("X8"), (byte)Core.ApiInterfaces.DeviceType.Lock)
        {
        }
    }
}
