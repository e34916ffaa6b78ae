using System.Linq;

namespace Ozeki.Common
{
    /// <summary>
    /// An extended logger that provides some internal functions
    /// </summary>
    public static class LoggerEx
    {
        /// <summary>
        /// Logs a message using a specified source logger name
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="loggerName">Source logger name</param>
        /// <param name="eventCode">Code of the message</param>
        /// <param name="message">Log message</param>
        public static void LogMessage(LogLevel level, string loggerName, int eventCode, string message)
        {
            // Always tagged as LogType.Message, whatever the code.
            Common.Logger.WriteMessage(LogType.Message, level, loggerName, eventCode, message);
        }

        /// <summary>
        /// Checks if network trace log level is enabled
        /// </summary>
        /// <returns>True if enabled</returns>
        public static bool NetworkTraceLevelEnabled()
        {
            // Exact match only: a target set to any other network level does not count, however
            // the levels are ordered.
            return Logger.Loggers.Values.Any(logger => logger.NetworkLogLevel == LogLevel.Trace);
        }
    }
}
