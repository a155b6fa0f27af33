namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the version number as 6 hex chars (read by GetVersionNumberTask).
    /// </summary>
    public class SetVersionNumberTask : SetFactoryValueTask
    {
        /// <summary>
        /// 266 gives "00010A"; 0xFFFFFF gives "FFFFFF", which reads back as unset.
        /// </summary>
        public SetVersionNumberTask(long versionNumber, byte destination) : base("C", versionNumber.ToString("X6"), destination)
        {
        }
    }
}
