/*
 * Lazily created singleton that persists OzComputer records. It registers itself as the default
 * item manager for that type.
 */
namespace Ozeki
{
    public class OzComputerManager : OzItemManager<OzComputer>
    {
        private static readonly object _sync = new object();

        private static OzComputerManager _instance;

        public static OzComputerManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Can be called on its own to create the manager early. The check is repeated under the
        /// lock, so concurrent first callers end up with one instance.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
                return;

            lock (_sync)
            {
                if (_instance == null)
                {
                    _instance = new OzComputerManager();
                }
            }
        }

        /// <summary>
        /// Persistence is set up before the default-manager registration.
        /// </summary>
        private OzComputerManager()
        {
            MakePersistent("AppData", "CRM", "Computers", "Computer_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzComputer), this, true);
        }
        
    }

}
