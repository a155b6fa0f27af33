namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the production year as 2 digits (read by GetProductionYearTask).
    /// </summary>
    public class SetProductionYearTask : SetFactoryValueTask
    {
        /// <summary>
        /// Year 5 gives "05"; a four-digit year sends four chars.
        /// </summary>
        public SetProductionYearTask(int productionYear, byte destination) : base("E", productionYear.ToString("D2"), destination)
        {
        }
    }
}
