using System;

namespace Ozeki
{
    /// <summary>
    /// The program's logging entry point: every part logs through a log source here. Each message
    /// is handed to OnLogWrite, which OzSystemLogger hooks to deliver it to the consumers (console,
    /// log files, log viewers) on its logger thread. Before the system logger runs, messages go to
    /// the boot console only (when one is attached).
    /// </summary>
    public static class OzLogger
    {
        public static OzLogSource DefaultLogSource = OzLogSource.Create("Default");

        public static event EventHandler<OzLoggerEventArgs> OnLogWrite;

        /// <summary>
        /// Raised with the log source as sender when the consumers of a source should drop what
        /// they hold.
        /// </summary>
        public static event EventHandler OnReset;

        public static void Log(OzLogSource logSource, LogLevel logLevel, string message)
        {
            var logMessage = new OzLogMessage(logSource ?? DefaultLogSource, logLevel, message);
            var handler = OnLogWrite;
            if (handler == null)
            {
                OzSystemLogger.WriteSysLog(logMessage.ToString());
                return;
            }

            try
            {
                handler(logMessage.LogSource, new OzLoggerEventArgs(logMessage));
            }
            catch
            {
                // Logging must never throw into the caller
            }
        }

        /// <summary>
        /// A message with a marker before it, e.g. "-->" and "<--" for data sent and received.
        /// With prefixEachLine every line of a multi-line message gets the marker; with
        /// writeToBootConsole the line goes to the boot console too.
        /// </summary>
        public static void Log(OzLogSource logSource, LogLevel logLevel, string prefix, string message,
            bool prefixEachLine = false, bool writeToBootConsole = false)
        {
            prefix ??= string.Empty;
            message ??= string.Empty;
            if (prefixEachLine)
                message = message.Replace("\r\n", "\n").TrimEnd('\n').Replace("\n", Environment.NewLine + prefix);

            Log(logSource, logLevel, prefix + message);
            if (writeToBootConsole)
                OzSystemLogger.WriteSysLog(prefix + message);
        }

        public static void Log(OzLogSource[] logSources, LogLevel logLevel, string message)
        {
            if (logSources == null)
                return;

            foreach (var logSource in logSources)
                Log(logSource, logLevel, message);
        }

        public static void Log(string logSourceName, LogLevel logLevel, string message)
        {
            Log(OzLogSource.Create(logSourceName), logLevel, message);
        }

        public static void Reset(OzLogSource logSource)
        {
            OnReset?.Invoke(logSource, EventArgs.Empty);
        }
    }
}
