using Ozeki;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Common
{
    /// <summary>
    /// Log provider for Ozeki logger using OzLogger.
    /// </summary>
    public class OzekiLogger : ILogger
    {
        /// <summary>
        /// Holds one log source per logger name, created on first use and then reused for every
        /// later event.
        /// </summary>
        private ConcurrentDictionary<string, OzLogSource> logSourceCache;

        /// <summary>
        /// Creates a new instance of Ozeki logger that uses OzLogger as log target.
        /// </summary>
        public OzekiLogger()
        {
            logSourceCache = new ConcurrentDictionary<string, OzLogSource>();
        }

        /// <summary>
        /// Gets all Ozeki log sources used by OzekiLogger.
        /// </summary>
        /// <returns>Log source names array.</returns>
        public string[] GetLogSourceNames()
        {
            var keys = logSourceCache.Keys;

            return keys.ToList().ToArray();
        }

        /// <summary>
        /// Appends log event to appropriate log source
        /// </summary>
        /// <param name="logEvent">Event the event that will be added to log</param>
        public void Append(LogEvent logEvent)
        {
            // If two threads miss here together, both create a source, but TryAdd keeps only the
            // first and the lookup below returns that stored one.
            if (!logSourceCache.ContainsKey(logEvent.LoggerName))
            {
                var logSource = OzLogSource.Create(logEvent.LoggerName);
                logSourceCache.TryAdd(logEvent.LoggerName, logSource);
            }

            OzLogSource outSource;
            logSourceCache.TryGetValue(logEvent.LoggerName, out outSource);
            // The logger name is not added to the text here, because the source itself was created
            // with that name.
            OzLogger.Log(outSource, logEvent.Level, logEvent.EventCode.ToString() + " " + logEvent.Message);
        }
    }
}
