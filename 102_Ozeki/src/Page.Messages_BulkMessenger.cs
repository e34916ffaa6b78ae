/*
 * Full-width vertical page that shows the Bulk Messenger navigation, with Messages marked active,
 * above the manager view of message templates.
 */
using Ozeki.Web.BuildInPages;

namespace Ozeki
{
    public class Page_Messages_BulkMessenger : OzGPC_List
    {
        public Page_Messages_BulkMessenger()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_BulkMessenger_LeftNavigation("Message templates"));
            Add(new Page_Manager<OzContent>(OzContentManager.Instance));
        }
    }
}
