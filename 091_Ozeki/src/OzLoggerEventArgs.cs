/*
 * Event arguments carrying one log message, which is set in the constructor and read-only
 * afterwards.
 */
using System;

namespace Ozeki
{
    public class OzLoggerEventArgs : EventArgs
    {
        public OzLogMessage LogMessage { get; private set; }

        public OzLoggerEventArgs(OzLogMessage logMessage)
        {
            LogMessage = logMessage;
        }
    }
}
