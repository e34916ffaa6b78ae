namespace Ozeki
{
    /// <summary>
    /// The availability changes (connected, disconnected) the domain and relay controllers of this station saw, stored under P2P/P2P_AvailabilityLog.
    /// </summary>
    public class OzAvailabilityLogManager : OzItemManager<OzAvailabilityLog>
    {
        private static readonly object _sync = new object();
        private static OzAvailabilityLogManager _instance;

        public static OzAvailabilityLogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAvailabilityLogManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzAvailabilityLogManager()
        {
            Name = "Availability log";
            var config = CreatePersistanceFileConfig("P2P", "P2P_AvailabilityLog", "Avl_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
