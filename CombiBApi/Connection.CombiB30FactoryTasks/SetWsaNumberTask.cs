namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the WSA number as 6 hex chars (read by GetWsaNumberTask).
    /// </summary>
    public class SetWsaNumberTask : SetFactoryValueTask
    {
        /// <summary>
        /// X6 pads to six hex chars; values above 0xFFFFFF or below zero give more.
        /// </summary>
        public SetWsaNumberTask(int wsaNumber, byte destination) : base("A", wsaNumber.ToString("X6"), destination)
        {
        }
    }
}
