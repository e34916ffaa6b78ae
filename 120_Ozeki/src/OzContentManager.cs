/*
 * Holds the single shared content manager, created lazily under a lock on first access to
 * Instance. Construction registers it as the default manager for OzContent, adds the lock
 * constraint and a unique-name constraint, then makes the collection persistent in the application
 * data directory under Content with the itm_ prefix.
 */
using System.Xml.Serialization;

namespace Ozeki
{
    public class OzContentManager : OzItemManager<OzContent>
    {
        private static readonly object _sync = new object();

        private static OzContentManager _instance;

        public static OzContentManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzContentManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzContentManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzContent), this, true);
            AddConstraint(new OzConstraint_LockContentTemplate());
            AddConstraint_UniqueName();

            MakePersistent(AppDataDir, "Content", "itm_");
        }
    }
}
