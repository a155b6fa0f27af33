namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the verifier id as 2 digits (read by GetVerifierIdTask).
    /// </summary>
    public class SetVerifierIdTask : SetFactoryValueTask
    {
        /// <summary>
        /// 7 gives "07"; GetVerifierIdTask parses the reply as decimal.
        /// </summary>
        public SetVerifierIdTask(int verifierId, byte destination) : base("V", verifierId.ToString("D2"), destination)
        {
        }
    }
}
