/*
 * Carries one log entry's level, message and logger prefix from CallLogger to its LogWrite
 * subscribers.
 */
using System;

namespace Ozeki.VoIP
{
    public class LogEventArgs : EventArgs
    {
        public string LoggerPrefix { get; set; }

        public string Message { get; set; }

        public LogLevel LogLevel { get; set; }
    }
}
