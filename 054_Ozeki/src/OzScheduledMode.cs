namespace Ozeki
{
    /// <summary>
    /// Specifies the repetition mode of a scheduled job.
    /// </summary>
    public enum OzScheduledMode
    {
        /// <summary>Run the job only once.</summary>
        Once,

        /// <summary>Run the job at fixed intervals.</summary>
        Periodic
    }
}
