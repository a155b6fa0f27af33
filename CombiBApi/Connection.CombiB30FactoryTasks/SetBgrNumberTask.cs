namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the BGR number as 4 digits (read by GetBgrNumberTask).
    /// </summary>
    public class SetBgrNumberTask : SetFactoryValueTask
    {
        /// <summary>
        /// D4 pads, so 42 gives "0042"; values above 9999 give five or more chars.
        /// </summary>
        public SetBgrNumberTask(int bgrNumber, byte destination) : base("B", bgrNumber.ToString("D4"), destination)
        {
        }
    }
}
