namespace Ozeki
{
    /// <summary>
    /// The store-and-forward queues of the relay controller: the messages kept for stations that are not registered, one queue per station, stored under P2P/P2P_StoreAndForward.
    /// </summary>
    public class OzStoreAndForwardQueueManager : OzItemManager<OzStoreAndForwardQueue>
    {
        private static readonly object _sync = new object();
        private static OzStoreAndForwardQueueManager _instance;

        public static OzStoreAndForwardQueueManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzStoreAndForwardQueueManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzStoreAndForwardQueueManager()
        {
            Name = "Store and forward queues";
            var config = CreatePersistanceFileConfig("P2P", "P2P_StoreAndForward", "Saf_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }

        /// <summary>
        /// The station's queue; a new empty one (added to the manager) when the station has none.
        /// </summary>
        public OzStoreAndForwardQueue FindOrCreateItem(string stationID)
        {
            lock (_sync)
            {
                OzStoreAndForwardQueue ret = this[stationID];
                if (ret != null) return ret;
                ret = new OzStoreAndForwardQueue(stationID);
                Add(ret);
                return ret;
            }
        }
    }
}
