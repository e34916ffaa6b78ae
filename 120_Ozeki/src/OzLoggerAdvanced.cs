using System;

namespace Ozeki
{
    /// <summary>
    /// Logging helpers: exceptions (the message and the exception text as an error, the stack
    /// trace at debug level) and debug lines, to the default log source when none is given.
    /// </summary>
    public static class OzLoggerAdvanced
    {
        public static void LogException(OzLogSource logSource, Exception ex, string message)
        {
            OzLogger.Log(logSource, LogLevel.Error, message + ex.Message);
            OzLogger.Log(logSource, LogLevel.Debug, ex.ToString());
        }

        public static void LogException(Exception ex, string message)
        {
            LogException(OzLogger.DefaultLogSource, ex, message);
        }

        public static void LogDebug(string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug, message);
        }
    }
}
