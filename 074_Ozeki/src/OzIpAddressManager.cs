/*
 * Lazily created singleton that persists OzIpAddress records under the "ComputerIPs" name.
 */
namespace Ozeki
{
    public class OzIpAddressManager : OzItemManager<OzIpAddress>
    {
        private static readonly object _sync = new object();

        private static OzIpAddressManager _instance;

        /// <summary>
        /// Double-checked locking: the lock is entered only while the instance is still null, and
        /// the inner check ensures a single construction.
        /// </summary>
        public static OzIpAddressManager Instance
        {
            get
            {
                // --- threadsafe, lazy loading singleton pattern ---
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzIpAddressManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Sets up persistence for IP address records.
        /// </summary>
        private OzIpAddressManager()
        {
            MakePersistent("AppData", "CRM", "ComputerIPs", "ComputerIP_");
        }
    }
}
