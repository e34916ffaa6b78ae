using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Base of the log consumers (console, files, memory cache). OzSystemLogger hands each message
    /// to DoLog; the consumer keeps the latest LogCacheSize messages (the log viewers read them with
    /// GetLogCacheCopy) and passes the message to Log. Open runs before the first message, DoClose on
    /// Close, DoReset on Reset.
    /// </summary>
    [Serializable]
    public class OzLogConsumer : IOzLogConsumer, IDisposable
    {
        private readonly LinkedList<OzLogMessage> _cache = new LinkedList<OzLogMessage>();
        private readonly object _openSync = new object();
        private bool _isOpen;

        public string Name { get; private set; }

        public OzConf_LogConsumer Config { get; private set; }

        protected OzLogConsumer()
        {
        }

        protected OzLogConsumer(OzConf_LogConsumer config)
        {
            Init(config.Name, config);
        }

        protected virtual void Init(string name, OzConf_LogConsumer configuration)
        {
            Name = name;
            Config = configuration;
        }

        public void DoLog(OzLogMessage log)
        {
            if (log == null || (Config != null && !Config.CanLog))
                return;

            addToCache(log);

            lock (_openSync)
            {
                if (!_isOpen)
                {
                    Open();
                    _isOpen = true;
                }
            }

            Log(log);
        }

        private void addToCache(OzLogMessage log)
        {
            int size = Config == null ? 100 : Config.LogCacheSize;
            lock (_cache)
            {
                _cache.AddLast(log);
                while (_cache.Count > size && _cache.Count > 0)
                    _cache.RemoveFirst();
            }
        }

        /// <summary>
        /// The latest messages, oldest first.
        /// </summary>
        public List<OzLogMessage> GetLogCacheCopy()
        {
            lock (_cache)
            {
                return _cache.ToList();
            }
        }

        protected virtual void Log(OzLogMessage logEntry)
        {
        }

        protected virtual void Open()
        {
        }

        protected virtual void DoClose()
        {
        }

        protected virtual void DoReset()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        public void Close()
        {
            lock (_openSync)
            {
                if (!_isOpen)
                    return;

                _isOpen = false;
                DoClose();
            }
        }

        public void Reset()
        {
            DoReset();
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return Config == null ? Name : Config.ToString();
        }
    }
}
