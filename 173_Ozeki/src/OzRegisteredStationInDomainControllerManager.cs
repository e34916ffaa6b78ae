namespace Ozeki
{
    /// <summary>
    /// The stations registered in the domain controllers of this station, one per station ID, stored under P2P/P2P_RegisteredStations.
    /// </summary>
    public class OzRegisteredStationInDomainControllerManager : OzItemManager<OzRegisteredStationInDirectory>
    {
        private static readonly object _sync = new object();
        private static OzRegisteredStationInDomainControllerManager _instance;

        public static OzRegisteredStationInDomainControllerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzRegisteredStationInDomainControllerManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzRegisteredStationInDomainControllerManager()
        {
            Name = "Registered stations";
            var config = CreatePersistanceFileConfig("P2P", "P2P_RegisteredStations", "Rst_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }

        /// <summary>
        /// The station's entry; a new one (added to the manager) when the station has none yet.
        /// </summary>
        public OzRegisteredStationInDirectory FindOrCreateItem(string stationID)
        {
            lock (_sync)
            {
                OzRegisteredStationInDirectory ret = this[stationID];
                if (ret != null) return ret;
                ret = new OzRegisteredStationInDirectory(stationID);
                Add(ret);
                return ret;
            }
        }
    }
}
