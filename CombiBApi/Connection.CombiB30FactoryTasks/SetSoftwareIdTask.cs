namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the software id as 2 hex chars (read by GetSoftwareIdTask).
    /// </summary>
    public class SetSoftwareIdTask : SetFactoryValueTask
    {
        /// <summary>
        /// 31 gives "1F"; 255 gives "FF", which GetSoftwareIdTask treats as unset.
        /// </summary>
        public SetSoftwareIdTask(int softwareId, byte destination) : base("F", softwareId.ToString("X2"), destination)
        {
        }
    }
}
