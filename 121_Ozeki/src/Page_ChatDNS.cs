/*
 * Builds the chat DNS admin area as a full-size tab control with four tabs, added in this order:
 * DNS records, DNS servers, the DNS client's event log and a grid of known domains. Page_ChatDNS
 * places one such control in a full-width list.
 */
namespace Ozeki
{
    public class OzGPC_TabControl_ChatDNS : OzGPC_TabControl
    {
        public OzGPC_TabControl_ChatDNS()
        {
            // The first two tab icons are looked up from the runtime types of the record and
            // server manager singletons.
            var img_manageDns = OzGPC_Image.CreateIconWithName(OzChatDNSRecordManager.Instance.GetType());
            var img_dnsServer = OzGPC_Image.CreateIconWithName(OzChatDNSServerManager.Instance.GetType());
            var renderer = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Known domains");

            var gridDomain = OzChatDomainManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzChatDomain>;

            AddTab(new OzGPC_TabItem(img_manageDns, OzChatDNSRecordManager.Instance.Admin()));
            AddTab(new OzGPC_TabItem(img_dnsServer, OzChatDNSServerManager.Instance.Admin()));
            addTabEvents("Chat DNS events", OzChatDNSClient.Instance.M.LogSource);
            AddTab(new OzGPC_TabItem(renderer, gridDomain));

            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();
        }

        /// <summary>
        /// Wraps a log viewer for the given source in a text-captioned tab; height 100% and flex 1
        /// let the viewer fill the tab.
        /// </summary>
        private void addTabEvents(string caption, OzLogSource logSource)
        {
            var page = new OzGPC_Logviewer(logSource)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } }
            };
            page.CSSUpdate();

            var item = new OzGPC_TabItem(caption, page);
            this.AddTab(item);
        }
    }

    public class Page_ChatDNS : OzGPC_List
    {
        public Page_ChatDNS()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            Add(new OzGPC_TabControl_ChatDNS());
        }
    }
}
