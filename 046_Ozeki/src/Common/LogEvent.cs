using System;
using Ozeki;

namespace Ozeki.Common
{
    /// <summary>
    /// A single log event
    /// </summary>
    public class LogEvent : EventArgs
    {
        /// <summary>
        /// Log type
        /// </summary>
        public LogType LogType { get; set; }

        /// <summary>
        /// Log level
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Source logger name
        /// </summary>
        public string LoggerName { get; private set; }

        /// <summary>
        /// Event's code
        /// </summary>
        public int EventCode { get; private set; }

        /// <summary>
        /// Event's message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Creates a log event
        /// </summary>
        /// <param name="logType">Log type.</param>
        /// <param name="level">Log level.</param>
        /// <param name="loggerName">Source logger name.</param>
        /// <param name="eventCode">Event's code.</param>
        /// <param name="message">Event's message.</param>
        public LogEvent(LogType logType, LogLevel level, string loggerName, int eventCode, string message)
        {
            // Values are stored as given, with no checks, so a null name or message reaches every
            // target. Only LogType can change after construction.
            this.LogType = logType;
            Level = level;
            LoggerName = loggerName;
            EventCode = eventCode;
            Message = message;
        }
    }
}
