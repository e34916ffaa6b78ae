/*
 * Makes a same-window hyperlink to an address book's details page, labelled with its Name. The URL
 * joins the URL-encoded details page name and the book's ID request string with an ampersand.
 */
namespace Ozeki
{
    public class OzGPC_AddressbookLinkSimple : OzGPC_Hyperlink
    {
        public OzGPC_AddressbookLinkSimple(OzAddressBook manager)
        {
            string url = GetUrl(manager);
            var label = new OzGPC_Label(manager.Name);
            Init(url, label, OzTargetPage._self);
        }

        private string GetUrl(OzManagedItem c)
        {
            return OzHttpUtility.UrlEncode(OzFeatureAddressBook.Instance.PageName_AddressBookDetails) + "&" + c.IDRequestString();
        }
    }
}
