/*
 * Turns warning, debug and info calls into LogEventArgs tagged with the prefix given at
 * construction, and raises them through the LogWrite event. The Format variants build the message
 * with string.Format first, so a bad format string throws before anything is raised. With no
 * subscriber attached, each message is dropped.
 */
using System;

namespace Ozeki.VoIP
{
    public class CallLogger
    {
        string _loggerPrefix;

        internal event EventHandler<LogEventArgs> LogWrite;

        public CallLogger(string prefix)
        {
            _loggerPrefix = prefix;
        }

        public void Warn(string message)
        {
            OnLogWrite(LogLevel.Warning, message);
        }

        public void WarnFormat(string message, params object[] parameters)
        {
            OnLogWrite(LogLevel.Warning, string.Format(message, parameters));
        }

        public void Debug(string message)
        {
            OnLogWrite(LogLevel.Debug, message);
        }

        public void DebugFormat(string message, params object[] parameters)
        {
            OnLogWrite(LogLevel.Debug, string.Format(message, parameters));
        }

        public void Info(string message)
        {
            OnLogWrite(LogLevel.Info, message);
        }

        public void InfoFormat(string message, params object[] parameters)
        {
            OnLogWrite(LogLevel.Info, string.Format(message, parameters));
        }

        void OnLogWrite(LogLevel logLevel,string message)
        {
            LogWrite?.Invoke(this, new LogEventArgs()
            {
                LogLevel = logLevel,
                Message = message,
                LoggerPrefix = _loggerPrefix
            });
        }
    }
}
