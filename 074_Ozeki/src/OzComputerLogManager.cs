/*
 * Lazily created singleton that persists OzComputerLog records. It registers itself as the default
 * item manager for that type.
 */
namespace Ozeki
{
    public class OzComputerLogManager : OzItemManager<OzComputerLog>
    {
        private static readonly object _sync = new object();

        private static OzComputerLogManager _instance;

        /// <summary>
        /// Double-checked locking: the unlocked check avoids the lock once the instance exists, and
        /// the second check stops two threads from both constructing it.
        /// </summary>
        public static OzComputerLogManager Instance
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
                            _instance = new OzComputerLogManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Persistence is set up, then the manager is registered as the default for OzComputerLog.
        /// </summary>
        private OzComputerLogManager()
        {
            MakePersistent("AppData", "CRM", "ComputerLogs", "Log_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzComputerLog), this, true);
        }
    }
}
