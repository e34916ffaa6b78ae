namespace Ozeki
{
    /// <summary>
    /// The possible statuses of a service.
    /// </summary>
    public enum OzServiceControllerStatus
    {
        /// <summary>
        /// Stopped
        /// </summary>
        [OzA_NiceTypeName("Stopped")]
        Stopped = 1,

        /// <summary>
        /// Start pending
        /// </summary>
        [OzA_NiceTypeName("Start pending")]
        StartPending,

        /// <summary>
        /// Stop pending
        /// </summary>
        [OzA_NiceTypeName("Stop pending")]
        StopPending,

        /// <summary>
        /// Running
        /// </summary>
        [OzA_NiceTypeName("Running")]
        Running,

        /// <summary>
        /// Continue pending
        /// </summary>
        [OzA_NiceTypeName("Continue pending")]
        ContinuePending,

        /// <summary>
        /// Pause pending
        /// </summary>
        [OzA_NiceTypeName("Pause pending")]
        PausePending,

        /// <summary>
        /// Paused
        /// </summary>
        [OzA_NiceTypeName("Paused")]
        Paused
    }
}
