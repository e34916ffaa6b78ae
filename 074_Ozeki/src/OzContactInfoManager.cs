/*
 * Lazily created singleton that persists OzContactInfo records and registers itself as their
 * default item manager.
 */
namespace Ozeki
{
    public class OzContactInfoManager : OzItemManager<OzContactInfo> 
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// volatile makes the assignment inside the lock visible to the unlocked null check only
        /// after setup has finished.
        /// </summary>
        private static volatile OzContactInfoManager _instance;
        public static OzContactInfoManager Instance
        {
            get
            {
                createInstance();
                return _instance;
            }
        }


        /// <summary>
        /// Double-checked creation: the second check inside the lock returns early if another
        /// thread finished creating the instance first.
        /// </summary>
        private static void createInstance()
        {
            if (_instance != null)
                return;

            lock (_sync)
            {
                if (_instance != null)
                    return;

                var instance = new OzContactInfoManager();
                // Setup runs inside the lock, and the instance is published only after setup
                // has finished.
                instance.setup();
                _instance = instance;
            }
        }

        /// <summary>
        /// The constructor is empty; persistence and registration run in setup before the instance
        /// is published.
        /// </summary>
        private OzContactInfoManager()
        {
        }

        private void setup()
        {
            this.MakePersistent("AppData", "CRM", "ContactInfo", "CIO_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzContactInfo), this, true);
        }
    }
}
