/*
 * Keeps one in-memory log consumer per log source name in a static concurrent dictionary, and
 * registers it with the system logger on every Create call. Dispose, called directly or from the
 * finalizer, unregisters it.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Ozeki
{
    public class OzValidator_MaxLog : OzValidator_Numeric
    {
        /// <summary>
        /// Passes 1 and 100 to the numeric base as its bounds.
        /// </summary>
        public OzValidator_MaxLog() : base(1, 100)
        {
        }
    }

    [Serializable()]
    public class OzLogConsumerMemCache : OzLogConsumer, IDisposable
    {
        private OzLogConsumerMemCache(string name)
        {
            var conf = new OzConf_LogConsumer();
            // Every cached consumer gets a fixed cache size of 100.
            conf.LogCacheSize = 100;
            base.Init(name, conf);
        }

        public static OzLogConsumerMemCache Create(OzLogSource logsource)
        {
            if (!_cacheConsumers.ContainsKey(logsource.Name))
            {
                // If two threads race here, TryAdd keeps only the first instance, and the lookup
                // below returns that stored one.
                _cacheConsumers.TryAdd(logsource.Name, new OzLogConsumerMemCache(logsource.Name));
            }

            OzLogConsumerMemCache consumer;
            _cacheConsumers.TryGetValue(logsource.Name, out consumer);

            OzSystemLogger.RegisterLogConsumer(logsource, consumer);
            return consumer;
        }

        ~OzLogConsumerMemCache()
        {
            Dispose();
        }

        public override void Dispose()
        {
            OzSystemLogger.UnRegisterLogConsumer(this);
        }

        private static ConcurrentDictionary<string, OzLogConsumerMemCache> _cacheConsumers = new ConcurrentDictionary<string, OzLogConsumerMemCache>();
    }
}
