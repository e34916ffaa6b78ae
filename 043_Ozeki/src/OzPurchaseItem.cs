using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A product bought by a customer; its charges keep their settings in ChargeData (under their
    /// own prefix), which is stored with the item.
    /// </summary>
    [OzA_NiceTypeName("Purchase item")]
    [DataContract(Name = "OzPurchaseItem", Namespace = "Ozeki")]
    public class OzPurchaseItem : OzManagedItemWithVisibleName
    {
        [DataMember]
        public ConcurrentDictionary<string, string> ChargeData = new ConcurrentDictionary<string, string>();
    }

    public class OzPurchaseItemManager : OzItemManager<OzPurchaseItem>
    {
        private static readonly object _sync = new object();
        private static OzPurchaseItemManager _instance;

        public static OzPurchaseItemManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        var m = new OzPurchaseItemManager();
                        m.MakePersistent("AppData", "Sales", "PurchaseItems", "PI_");
                        _instance = m;
                    }
                    return _instance;
                }
            }
        }
    }
}
