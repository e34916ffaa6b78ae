namespace Ozeki.Common
{
    public class OzLoggerPBXSessions : ILogger
    {
        Ozeki.OzLogSource _logSource;

        public OzLoggerPBXSessions(Ozeki.OzLogSource logSource)
        {
            _logSource = logSource;
        }

        /// <summary>
        /// Drops the listed high-volume message and transaction events; all other events are
        /// written to the log source with their code in front of the message.
        /// </summary>
        public void Append(LogEvent logEvent)
        {
            if (logEvent.EventCode == 30007) return; // sip msg sent
            if (logEvent.EventCode == 30008) return; // sip msg received
            if (logEvent.EventCode == 30009) return; // sip msg sent raw
            if (logEvent.EventCode == 30010) return; // sip msg received raw
            if (logEvent.EventCode == 30012) return; // socket send
            if (logEvent.EventCode == 83002) return; // transaction created
            if (logEvent.EventCode == 83003) return; // transaction destroyed

            Ozeki.OzLogger.Log(_logSource, logEvent.Level, logEvent.EventCode.ToString() + " " + logEvent.Message);
        }
    }
}
