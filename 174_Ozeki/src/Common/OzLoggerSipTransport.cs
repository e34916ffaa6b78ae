/*
 * Forwards only SIP transport-layer log events to OzLogger under the log source given at
 * construction, dropping codes 30007 and 30009 and tagging 30008 with "<---" and 30010 with
 * "--->".
 */
using Ozeki;

namespace Ozeki.Common {
    public class OzLoggerSipTransport : ILogger {
        private OzLogSource _logSource;

        public OzLoggerSipTransport(OzLogSource logSource) {
            _logSource = logSource;
        }

        public void Append(LogEvent logEvent) {
            // Events from any other logger name are dropped before any code check.
            if (logEvent.LoggerName != "OzekiSDK.SIP.TransportLayer") {
                return;
            }

            if (logEvent.EventCode == 30007) {
                return; // hidden
            }
            if (logEvent.EventCode == 30008) {
                OzLogger.Log(_logSource, logEvent.Level, "<---", logEvent.EventCode + " " + logEvent.Message, true, false);
            } else if (logEvent.EventCode == 30009) {
                return; // hidden
            } else if (logEvent.EventCode == 30010) {
                OzLogger.Log(_logSource, logEvent.Level, "--->", logEvent.EventCode + " " + logEvent.Message, true, false);
            } else {
                // Other codes use the shorter overload, with the code prefixed to the message,
                // such as "30011 text".
                OzLogger.Log(_logSource, logEvent.Level, logEvent.EventCode + " " + logEvent.Message);
            }
        }
    }
}
