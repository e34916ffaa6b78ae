/*
 * Keeps the domain controllers that are registered with the relay controller, one per domain, as
 * one shared, file-backed collection. Instance builds it on first use, and the private constructor
 * names it and attaches file storage, so every caller sees the same stored set.
 */
namespace Ozeki
{
    /// <summary>
    /// The domain controllers registered in the relay controller of this station, one per domain, stored under P2P/P2P_ServicedDomainControllers.
    /// </summary>
    public class OzServicedDomainControllerManager : OzItemManager<OzServicedDomainController>
    {
        private static readonly object _sync = new object();
        private static OzServicedDomainControllerManager _instance;

        public static OzServicedDomainControllerManager Instance
        {
            get
            {
                // Once the manager exists, callers return it without taking the lock; only the
                // first callers contend for _sync.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzServicedDomainControllerManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzServicedDomainControllerManager()
        {
            Name = "Serviced domain controllers";
            var config = CreatePersistanceFileConfig("P2P", "P2P_ServicedDomainControllers", "Sdc_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
