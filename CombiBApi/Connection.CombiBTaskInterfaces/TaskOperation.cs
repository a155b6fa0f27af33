namespace Connection.CombiBTaskInterfaces
{
    /// <summary>
    /// Operation of a task, written into the frame as a char.
    /// </summary>
    public enum TaskOperation
    {
        Get = 'R',
        /// <summary>
        /// Aliases. The char goes into the frame, so Read sends 'R' and Write sends 'W'.
        /// </summary>
        Read = Get,
        Set = 'W',
        Write = Set
    }
}
