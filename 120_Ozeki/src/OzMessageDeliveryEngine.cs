using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Knows which connections can take messages now: a connection registers as a destination
    /// when its messaging comes up and unregisters when it goes down. The messaging powers read
    /// the destination list (refreshing their copy when LastDestinationListUpdate changes), and the
    /// router finds connections by ID in DestinationCache.
    /// </summary>
    public class OzMessageDeliveryEngine
    {
        private static OzMessageDeliveryEngine _instance;
        private static readonly object _sync = new object();

        public static OzMessageDeliveryEngine Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzMessageDeliveryEngine();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly ConcurrentDictionary<string, OzC> _destinations = new ConcurrentDictionary<string, OzC>();
        private OzC[] _destinationList = new OzC[0];

        public bool Started { get; private set; }

        /// <summary>
        /// Connections that can take messages, by connection ID.
        /// </summary>
        public ConcurrentDictionary<string, OzC> DestinationCache
        {
            get { return _destinations; }
        }

        public OzC[] Destinations
        {
            get { return _destinationList; }
        }

        /// <summary>
        /// Environment.TickCount of the last change of the destination list.
        /// </summary>
        public int LastDestinationListUpdate { get; private set; }

        public void Start()
        {
            Started = true;
        }

        public void Stop()
        {
            Started = false;
        }

        public void RegisterDestination(OzC c)
        {
            if (c == null)
            {
                return;
            }
            _destinations[c.ID] = c;
            listChanged();
        }

        public void UnregisterDestination(OzC c)
        {
            if (c == null)
            {
                return;
            }
            OzC removed;
            if (_destinations.TryRemove(c.ID, out removed))
            {
                listChanged();
            }
        }

        private void listChanged()
        {
            _destinationList = _destinations.Values.ToArray();
            LastDestinationListUpdate = Environment.TickCount;
        }
    }
}
