/*
 * Full-width vertical page that shows the Bulk Messenger navigation, with Connections marked
 * active, followed by the admin view that the connection manager builds.
 */
using Ozeki.Web.BuildInPages;

namespace Ozeki
{
    public class Page_Connections_BulkMessenger : OzGPC_List
    {
        public Page_Connections_BulkMessenger()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_BulkMessenger_LeftNavigation("Connections"));
            Add(connectionList());
        }

        private OzGPC connectionList()
        {
            return OzConnectionManager.Instance.Admin();
        }
    }
}
