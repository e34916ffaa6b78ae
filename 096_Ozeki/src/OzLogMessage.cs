using System;

namespace Ozeki
{
    /// <summary>
    /// One log entry. Its text form is the line written to the console and to the log files:
    /// "yyyy-MM-dd HH:mm:ss LEVL Source: message", the level in the third space-separated token
    /// as the log viewers read it back.
    /// </summary>
    [Serializable]
    public class OzLogMessage
    {
        public DateTime Time { get; private set; }
        public OzLogSource LogSource { get; private set; }
        public LogLevel LogLevel { get; private set; }
        public string Message { get; private set; }

        public OzLogMessage(OzLogSource logSource, LogLevel logLevel, string message)
        {
            Time = DateTime.Now;
            LogSource = logSource;
            LogLevel = logLevel;
            Message = message;
        }

        /// <summary>
        /// The four letter level tokens the log viewers parse (INFO, ERRO, WARN, DEBU, NONE, TRAC).
        /// </summary>
        public static string GetLogLevelAsString(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Error: return "ERRO";
                case LogLevel.Warning: return "WARN";
                case LogLevel.Information: return "INFO";
                case LogLevel.Debug: return "DEBU";
                case LogLevel.Trace: return "TRAC";
                case LogLevel.None: return "NONE";
                default: return "ERRO";
            }
        }

        public override string ToString()
        {
            return Time.ToString("yyyy-MM-dd HH:mm:ss") + " " + GetLogLevelAsString(LogLevel) + " " +
                   (LogSource == null ? string.Empty : LogSource.Name) + ": " + Message;
        }
    }
}
