namespace TaskFramework.Constants
{
    /// <summary>
    /// Lifecycle states. NotStarted, Ended and Cancelled allow structural changes.
    /// The upper-case names are the binary manager's names for the same states; QUEUED is its own.
    /// </summary>
    public enum TaskState
    {
        NotStarted,
        Started,
        Paused,
        Ended,
        Errored,
        Cancelled,
        QUEUED,
        UN_SCHEDULED = NotStarted,
        INITIALIZED = NotStarted,
        IN_PROGRESS = Started,
        RUNNING = Started,
        PAUSED = Paused,
        INTERRUPTED = Paused,
        ENDED = Ended,
        COMPLETED = Ended,
        ERRORED = Errored,
        ERROR_ENCOUNTERED = Errored,
        FAILED = Errored,
        ABORTED = Cancelled,
        STOPPED = Cancelled
    }
}
