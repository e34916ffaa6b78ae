/*
 * Full-width vertical page that shows the Bulk Messenger navigation, with Connections active,
 * above a view of the connections limited to those that can send messages to people. The choices
 * for creating new ones come from the human-connections type selector.
 */
using Ozeki;
using Ozeki.Libs.HTML;
using Ozeki.Web;
using Ozeki.Web.BuildInPages;

namespace Ozeki
{
    public class Page_HumanConnections_BulkMessenger : OzGPC_List
    {
        public Page_HumanConnections_BulkMessenger()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_BulkMessenger_LeftNavigation("Connections"));
            Add(new OzGPC_ItemManagerView<OzC>(OzConnectionManager.Instance, x => x is IOzHumanMessaging_Send, typeof(OzGPC_HumanConnectionsTypeSelector)));
        }
    }
}
