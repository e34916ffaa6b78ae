/*
 * Lazily created singleton that persists OzComputerIpAddressLink records. It also registers itself
 * as the default item manager for that type.
 */
namespace Ozeki
{
    public class OzComputerIpAddressLinkManager : OzItemManager<OzComputerIpAddressLink>
    {
        private static readonly object _sync = new object();

        private static OzComputerIpAddressLinkManager _instance;

        public static OzComputerIpAddressLinkManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Public, so callers can build the manager ahead of first use. The null check is repeated
        /// under the lock so that concurrent first calls create only one instance.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
                return;

            lock (_sync)
            {
                if (_instance == null)
                {
                    _instance = new OzComputerIpAddressLinkManager();
                }
            }
        }

        /// <summary>
        /// Persistence is set up before the manager registers itself as the default manager for
        /// link records.
        /// </summary>
        private OzComputerIpAddressLinkManager()
        {
            MakePersistent("AppData", "CRM", "ComputersIpAddressLink","ComputerIpAddress_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzComputerIpAddressLink), this , true);
        }
    }

}
