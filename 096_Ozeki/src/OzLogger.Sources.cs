using System;

namespace Ozeki
{
    /// <summary>
    /// The program's logging entry point, shared by the starter and the server it boots: every
    /// part logs through a log source here. Once a log system hooks OnLogWrite (the server's
    /// OzSystemLogger, which delivers to the consoles, log files and log viewers), each message is
    /// handed to it; before that, and after it unhooks, the starter's console and month file take
    /// the lines.
    /// </summary>
    public static partial class OzLogger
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
            logSource ??= DefaultLogSource;
            var handler = OnLogWrite;
            if (handler == null)
            {
                Log(logSource.Name, logLevel, message);
                return;
            }

            try
            {
                handler(logSource, new OzLoggerEventArgs(new OzLogMessage(logSource, logLevel, message)));
            }
            catch
            {
                // Logging must never throw into the caller
            }
        }

        /// <summary>
        /// A message with a marker before it, e.g. "-->" and "<--" for data sent and received.
        /// With prefixEachLine every line of a multi-line message gets the marker; with
        /// writeToBootConsole the line goes to the starter's console too.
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
                logToScreen(prefix + message);
        }

        public static void Log(OzLogSource[] logSources, LogLevel logLevel, string message)
        {
            if (logSources == null)
                return;

            foreach (var logSource in logSources)
                Log(logSource, logLevel, message);
        }

        public static void Log(OzLogSource[] logSources, LogLevel logLevel, string prefix, string message)
        {
            if (logSources == null)
                return;

            foreach (var logSource in logSources)
                Log(logSource, logLevel, prefix, message);
        }

        public static void Reset(OzLogSource logSource)
        {
            OnReset?.Invoke(logSource, EventArgs.Empty);
        }
    }
}
