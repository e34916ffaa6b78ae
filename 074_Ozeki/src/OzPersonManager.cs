/*
 * Keeps people through a lazily created singleton manager, and puts a thread-safe per-ID cache of
 * person objects in front of the manager's own lookup.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPersonManager : OzItemManager<OzPerson>
    {
        Dictionary<string, string> IDCache;

        ConcurrentDictionary<string, OzPerson> CacheData;
        private void createIDCache()
        {
            IDCache = new Dictionary<string, string>();
            CacheData = new ConcurrentDictionary<string, OzPerson>();
        }

        /// <summary>
        /// Lookups that find nothing are not cached, so a missing ID goes to the manager every
        /// time. If two threads miss at once, TryAdd keeps the first entry, and the other caller
        /// returns the object it loaded itself.
        /// </summary>
        public OzPerson Cache(string id)
        {
            if (CacheData.TryGetValue(id, out OzPerson person))
            {
                return person;
            }
            var user = this[id];
            if (user == null)
            {
                return null;
            }
            CacheData.TryAdd(id, user);
            return user;
        }

        static readonly object _sync = new object();
        static OzPersonManager _instance;
        public static OzPersonManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzPersonManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzPersonManager() : base()
        {
            this.MakePersistent("AppData", "CRM", "People", "Person_");
            // The cache dictionaries are created here, so Cache works only on an instance obtained
            // through Instance.
            createIDCache();
        }
    }
}
