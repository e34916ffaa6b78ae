namespace Ozeki
{
    public enum OzTaskExecutionMode : byte
    {
        Sync,
        Async,
        Unexecutable,
        /// <summary>
        /// The task goes on by itself and reports its end through CallOnTaskCompleted/CallOnTaskFailed.
        /// </summary>
        DelayedExecution,
        /// <summary>
        /// The task finished within its DoExecute.
        /// </summary>
        Completed,
        Done = Completed
    }
    /// <summary>
    /// Values are fixed explicitly, so a zeroed field reads as ExecutionResultNotAvailable.
    /// </summary>
    public enum OzTaskExecutionResult
        : byte
    {
        /// <summary>
        /// The result is not available by any reason.
        /// </summary>
        ExecutionResultNotAvailable = 0,
        /// <summary>
        /// The execution is still pending.
        /// </summary>
        ExecutionPending = 1,
        /// <summary>
        /// Execution finished with success.
        /// </summary>
        ExecutionSuccess = 2,
        /// <summary>
        /// Execution finished with failure.
        /// </summary>
        ExecutionFailed = 3,
        Failed = ExecutionFailed
    }

    /// <summary>
    /// NotStarted is 0, so a default-initialised state reads as not started.
    /// </summary>
    public enum OzTaskState
        : byte
    {
        NotStarted = 0,
        Executing = 1,
        Completed = 2,
        Suspended = 3,
        Deleted = 4,
        Resumed = 5,
        Failed = 6
    }
}
