namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Leaves factory mode: writes the factory state "1A" (read by GetFactoryStateTask; "FF" is factory mode).
    /// </summary>
    public class SetFactoryStateTask : SetFactoryValueTask
    {
        /// <summary>
        /// Fixed value; the only parameter is the destination.
        /// </summary>
        public SetFactoryStateTask(byte destination) : base("H", "1A", destination)
        {
        }
    }
}
