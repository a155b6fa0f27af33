namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes the production calendar week as 2 digits (read by GetProductionCalendarWeekTask).
    /// </summary>
    public class SetProductionCalendarWeekTask : SetFactoryValueTask
    {
        /// <summary>
        /// D2 pads, so week 7 gives "07"; the week range is not checked here.
        /// </summary>
        public SetProductionCalendarWeekTask(int productionCalendarWeek, byte destination) : base("D", productionCalendarWeek.ToString("D2"), destination)
        {
        }
    }
}
