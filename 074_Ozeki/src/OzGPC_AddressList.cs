/*
 * Renders the addresses linked to one owner, given by a type ID and an ID. On each IndexB the list
 * is emptied and rebuilt from the address-owner records whose owner fields match both values.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_AddressList : OzGPC_List
    {
        string _entityTypeID;
        string _entityID;

        public OzGPC_AddressList(string entityTypeID, string entityID)
        {
            _entityID = entityID;
            _entityTypeID = entityTypeID;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            base.Clear(false);
            base.Add(createAddressList());
        }

        OzGPC createAddressList()
        {
            var tags = OzAddressOwnerManager.Instance.Select()
                .Where(x => x.OwnerTypeID == _entityTypeID && x.OwnerID == _entityID)
                .Query();

            // When no owner record matches, a null component is returned instead of an empty list.
            if (tags.Count == 0)
            {
                return new OzGPC_Null();
            }

            var list = new OzGPC_List();
            list.ItemDistance = "5px";
            foreach (var owner in tags)
            {
                var to = owner.Address;
                list.Add<OzGPC_AddressDisplay>(new OzGPC_AddressDisplay(to));
            }

            return list;
        }
    }
}
