/*
 * Full-width tunnels page with a full-page tab control, tabs on the left, holding tabs for the
 * tunnel listener grid, incoming, relayed and outgoing tunnel lists, and the tunneling event log.
 */
namespace Ozeki
{
    public class Page_Tunnels : OzGPC_List_FullWidth
    {
        public Page_Tunnels()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            
            // Attach tabs
            CreateTabs();
        }

        private void CreateTabs()
        {
            // Create the tab container
            var tc = new OzGPC_TabControl( TabPosition.Left, OzGPC_TabControl.TabControlStyle.Fullpage );
            
            // Flex
            tc.CSS.Box.Flex = "1";
            // Flex 1 lets the tab control take the remaining space in the list.
            tc.CSSUpdate();
            
            // Tunnel listeners
            try
            {
                // Listeners are picked from the connection manager with a type filter and shown as
                // a grid. Each tab is built in its own try block, so a tab whose building throws
                // is left out while the others still appear, and the tab count can vary.
                var tlist = OzConnectionManager.Instance.Admin(OzAdminType.Grid, x => x is OzTunnelListener);
                tc.AddTab("Leg A listening", tlist);
            }
            catch { }

            // Leg A tunnels
            try
            {
                var a_tunnels = OzTunnelInManager.Instance.Admin();
                tc.AddTab("Leg A: incoming", a_tunnels);
            }
            catch { }

            // Relaying
            try
            {
                var r_tunnels = OzControlledTunnelManager.Instance.Admin();
                tc.AddTab("Relaying", r_tunnels);
            }
            catch { }

            // Leg B tunnels
            try
            {
                var b_tunnels = OzTunnelOutManager.Instance.Admin();
                tc.AddTab("Leg B: outgoing", b_tunnels);
            }
            catch { }

            // Events log
            try
            {
                // The event log is limited to the chat client's tunneling log source.
                var log = new Page_Events(OzChatClient.Instance.LogSourceTunneling);
                tc.AddTab("Events", log);
            }
            catch { }

            // Attach tab control
            Add(tc,"100%", "100%");
        }
    }
}
