using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A kind of entity tag; its ID is what an entity tag stores as its TagTypeID.
    /// </summary>
    [OzA_NiceTypeName("Entity tag type")]
    [DataContract(Name = "OzEntityTagType", Namespace = "Ozeki")]
    public class OzEntityTagType : OzManagedItemWithName
    {
    }

    /// <summary>
    /// Keeps the entity tag types and caches lookups by ID, as the contact info types do.
    /// </summary>
    public class OzEntityTagTypeManager : OzItemManager<OzEntityTagType>
    {
        private static readonly object _sync = new object();
        private static OzEntityTagTypeManager _instance;
        private readonly ConcurrentDictionary<string, OzEntityTagType> _cache = new ConcurrentDictionary<string, OzEntityTagType>();

        public static OzEntityTagTypeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            var m = new OzEntityTagTypeManager();
                            m.MakePersistent("AppData", "CRM", "EntityTagType", "ETT_");
                            _instance = m;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only found items are cached, so a missing ID is looked up again on each call.
        /// </summary>
        public OzEntityTagType Cache(string id)
        {
            OzEntityTagType ret;
            if (_cache.TryGetValue(id, out ret))
            {
                return ret;
            }
            ret = this[id];
            if (ret != null)
            {
                _cache.TryAdd(id, ret);
            }
            return ret;
        }
    }
}
