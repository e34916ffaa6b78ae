using System.Collections.Concurrent;

namespace Ozeki.OzML
{
    /// <summary>
    /// Holds the OzML engines that run on their own (started by an event, not by a request) until
    /// they complete, so nothing else has to keep them.
    /// </summary>
    public class AsyncOzmlEngineContainer
    {
        private static readonly AsyncOzmlEngineContainer _instance = new AsyncOzmlEngineContainer();
        private readonly ConcurrentDictionary<OzMLEngine, bool> _engines = new ConcurrentDictionary<OzMLEngine, bool>();

        public static AsyncOzmlEngineContainer Instance
        {
            get { return _instance; }
        }

        public bool TryAdd(OzMLEngine engine)
        {
            return _engines.TryAdd(engine, true);
        }

        public bool TryRemove(OzMLEngine engine)
        {
            return _engines.TryRemove(engine, out _);
        }
    }
}
