namespace Connection.CombiBTaskInterfaces
{
    /// <summary>
    /// State of a user code as the lock answers it.
    /// </summary>
    public enum ResultValueUserCodeState
    {
        NotDefined = 'I',
        Disabled = 'J',
        Enabled = 'K',
        /// <summary>
        /// Aliases: a Deleted code reads back as NotDefined, an Active one as Enabled.
        /// </summary>
        Deleted = NotDefined,
        Active = Enabled
    }
}
