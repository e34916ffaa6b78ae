/*
 * Full-width vertical page that stacks the Bulk Messenger left navigation, with the Address book
 * link marked active, above the manager view of address books.
 */
using Ozeki.Web.BuildInPages;

namespace Ozeki
{
    public class Page_Addressbooks_BulkMessenger : OzGPC_List
    {
        public Page_Addressbooks_BulkMessenger()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_BulkMessenger_LeftNavigation("Addressbook"));
            Add(new Page_Manager<OzAddressBook>(OzAddressbookManager.Instance));
        }
    }
}
