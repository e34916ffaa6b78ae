/*
 * Defines a shopping basket as a serializable managed item with an owner email and a creation date
 * stored as text. Its basket items are kept in a manager that is created on first access and
 * stored under a folder path built from the owner email and the basket ID.
 */
using Ozeki.OzA_AForm_adds;
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractList_adds;
using Ozeki.OzA_AbstractForm_adds;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Basket")]
    [OzA_Icon("addbutton.svg")]
    [DataContract(Name = "OzBasket", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Basket", DescriptionLabel = "This is a shopping basket.")]
    public class OzBasket : OzManagedItem
    { 
        [DataMember]
        public string OwnerEmail
        {
            get;
            set;
        }
        [DataMember]
        public string CreateDate
        {
            get;
            set;
        }
        OzItemManager<OzBasketItem> _items;
        OzItemManager<OzBasketItem> Items
            {
                get
                {
                    // Lazy creation: the first read builds and caches the manager, and later reads
                    // return the cached one. OwnerEmail and ID must therefore be set before the
                    // first access, because they are fixed into the storage path at that moment.
                    return _items ?? createBasketItemManager();
                }
            }

        OzItemManager<OzBasketItem> createBasketItemManager()
        {
            _items = new OzItemManager<OzBasketItem>();
            // The path runs "AppData", "AppStore", "Account", then the owner email in ToFileName
            // form, then "BasketItems" and the basket ID, and ends with the "BasketItem_" entry
            // prefix.
            _items.MakePersistent(new string[] {"AppData", "AppStore", "Account", CyneTraStrings.ToFileName(OwnerEmail), "BasketItems", ID, "BasketItem_"});
            return _items;
        }
    }
}
