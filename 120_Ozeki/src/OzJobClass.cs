namespace Ozeki
{
    /// <summary>
    /// The kind of resource a background job uses; OzFeatureBackground runs each kind on its own
    /// worker thread, synchronously (queued in order) or asynchronously.
    /// </summary>
    public enum OzJobClass : byte
    {
        CPU_Sync,
        CPU_Async,
        Computation,
        Disk,
        Log,
        LogDisk,
        Net_Sync,
        Net_Async,
        LongTask
    }
}
