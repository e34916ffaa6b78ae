/*
 * Lazily created singleton that persists OzPersonRelationship records and registers itself as
 * their default item manager.
 */
namespace Ozeki
{
    public class OzPersonRelationshipManager : OzItemManager<OzPersonRelationship> {
        private static readonly object _sync = new object();
        /// <summary>
        /// Only written inside the lock in createInstance, after setup has run.
        /// </summary>
        private static OzPersonRelationshipManager _instance;
        public static OzPersonRelationshipManager Instance
        {
            get
            {
                createInstance();
                return _instance;
            }
        }


        /// <summary>
        /// Double-checked creation: the early return skips the lock once the instance exists, and
        /// the second check covers a thread that finished creation while this one waited.
        /// </summary>
        private static void createInstance()
        {
            if (_instance != null)
                return;

            lock (_sync)
            {
                if (_instance != null)
                    return;

                var instance = new OzPersonRelationshipManager();
                // Setup runs inside the lock, before the instance becomes visible to callers
                // outside it.
                instance.setup();
                _instance = instance;
            }
        }

        /// <summary>
        /// The constructor is empty so that the persistence work happens in setup before the
        /// instance is published.
        /// </summary>
        private OzPersonRelationshipManager()
        {
        }

        private void setup()
        {
            this.MakePersistent("AppData", "CRM", "PersonRelationship", "PR_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzPersonRelationship), this, true);
        }
    }
}
