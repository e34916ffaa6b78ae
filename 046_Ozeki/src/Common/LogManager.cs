using System.Collections.Concurrent;

namespace Ozeki.Common
{
    /// <summary>
    /// Manages log messages. 
    /// LogManager provides a list of predefined log messages if it is needed.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Keyed by code; the first registration for a code wins.
        /// </summary>
        private static readonly ConcurrentDictionary<int, LogMessageInfo> Messages = new ConcurrentDictionary<int, LogMessageInfo>();

        /// <summary>
        /// Registers any log message to the log manager
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="code">Log code</param>
        /// <param name="message">Log message pattern</param>
        public static void RegisterLogMessage(LogLevel level, int code, string message)
        {
            var info = new LogMessageInfo(code, level, message);
            // A later registration with the same code is ignored rather than replacing the earlier
            // one.
            Messages.TryAdd(code, info);
        }

        /// <summary>
        /// Gets a logger using the specified name
        /// </summary>
        /// <param name="name">Name of the source logger</param>
        /// <returns>Logger implementation</returns>
        public static ILog GetLogger(string name)
        {
            // "OzekiSDK." is prefixed, so GetLogger("Call") logs as "OzekiSDK.Call". A new
            // instance is returned on every call.
            return new LogImpl("OzekiSDK." + name);
        }

        /// <summary>
        /// Logs a message specified by its code
        /// </summary>
        /// <param name="log">Logger to use</param>
        /// <param name="code">Code of the predefined log message</param>
        /// <param name="args">(Optional) arguments to use for the message</param>
        public static void LogWithCode(this ILog log, int code, params object[] args)
        {
            // Never throws. A format error, such as "{1}" with one argument, or a failing target
            // falls to the catch, and a failure there is swallowed too.
            try
            {
                LogMessageInfo info;
                Messages.TryGetValue(code, out info);
                if (info == null)
                {
                    // Unregistered codes still produce an Info line that carries the code.
                    log.Log(LogLevel.Info, code, "Invalid log code: " + code);
                    return;
                }
                var message = string.Format(info.Message, args);
                log.Log(info.Level, code, message);
            }
            catch
            {
                try
                {
                    log.Log(LogLevel.Info, code, "Invalid log message for code " + code);
                }
                catch { }
            }


        }
    }

    internal class LogMessageInfo
    {
        public int Code { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }

        public LogMessageInfo(int code, LogLevel level, string message)
        {
            Code = code;
            Level = level;
            Message = message;
        }
    }
}
