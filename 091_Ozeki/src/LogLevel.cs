namespace Ozeki
{
    /// <summary>
    /// Logging level enumerator.
    /// </summary>
    [Serializable]
    public enum LogLevel : byte
    {
        /// <summary>Log only the errors</summary>
        Error,

        /// <summary>Log warnings and errors only</summary>
        Warning,

        /// <summary>Log informational messages, warnings and errors.</summary>
        Information,

        /// <summary>Log debug messages. Logging is below information level.</summary>
        Debug,

        /// <summary>Save trace file. The lowest log level.</summary>
        Trace,

        /// <summary>No logging.</summary>
        None,
    }
}
