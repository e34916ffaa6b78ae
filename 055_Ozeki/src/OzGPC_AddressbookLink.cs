/*
 * Item-count label for a book; its link is the URL-encoded details page name, "&" and the item's
 * ID request string.
 */
namespace Ozeki
{
    public class OzGPC_AddressbookLink : OzGPC_ItemCountLabel<OzContact>
    {
        public OzGPC_AddressbookLink(OzAddressBook manager) : base(manager)
        {
        }
        protected override string GetUrl(OzManagedItem c)
        {
            return OzHttpUtility.UrlEncode(OzFeatureAddressBook.Instance.PageName_AddressBookDetails) + "&" + c.IDRequestString();
        }
    }
}
