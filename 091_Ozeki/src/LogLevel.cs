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

        // Other names the callers use for the same levels
        Info = Information, Notice = Information, Notification = Information, Normal = Information,
        NORM = Information, Standard = Information, Success = Information, Medium = Information,
        Warn = Warning, WARN = Warning, High = Warning, ExceptionHandled = Warning,
        ERROR = Error, FAIL = Error, DANGER = Error, Critical = Error,
        DEBUG = Debug, EXTRA = Debug, Detailed = Debug, DetailedInfo = Debug, Low = Debug,
    }
}
