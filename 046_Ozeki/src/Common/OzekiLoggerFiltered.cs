using Ozeki;
using System.Linq;

namespace Ozeki.Common
{
    /// <summary>
    /// Forwards only events whose logger name is one of the given filters; every other event is
    /// dropped before reaching OzLogger.
    /// </summary>
    public class OzekiLoggerFiltered : ILogger
    {
        public OzekiLoggerFiltered(OzLogSource logSource, string[] logFilters)
        {
            _logSource = logSource;
            _logFilters = logFilters;
        }

        private OzLogSource _logSource;
        private string[] _logFilters;

        /// <summary>
        /// Appends log event to appropriate log source
        /// </summary>
        /// <param name="logEvent">Event the event that will be added to log</param>
        public void Append(LogEvent logEvent)
        {
            // Exact, case-sensitive match on the whole name, so a prefix of a filter does not
            // pass.
            if (_logFilters.Contains(logEvent.LoggerName) == false)
            {
                return;
            }

            OzLogger.Log(_logSource, logEvent.Level, logEvent.LoggerName + ": " + logEvent.EventCode.ToString() + " " + logEvent.Message);
        }
    }
}
