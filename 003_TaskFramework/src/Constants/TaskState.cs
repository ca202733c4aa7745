namespace TaskFramework.Constants
{
    /// <summary>
    /// Lifecycle states. NotStarted, Ended and Cancelled allow structural changes.
    /// </summary>
    public enum TaskState
    {
        NotStarted,
        Started,
        Paused,
        Ended,
        Errored,
        Cancelled
    }
}
