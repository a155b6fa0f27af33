namespace Connection.CombiBTaskInterfaces
{
    /// <summary>
    /// Result of a task or of a list of tasks. The first value (the default) is not a success.
    /// </summary>
    public enum Result
    {
        Error,
        Ok,
        Cancelled,
        PollingFinish,
        TaskCanceled,
        InterruptBySafelock,
        /// <summary>
        /// Aliases share values, so Successful, NoError and TaskSucceed all compare equal to Ok.
        /// </summary>
        Successful = Ok,
        NoError = Ok,
        TaskSucceed = Ok,
        Timeout = Error,
        Failure = Error
    }
}
