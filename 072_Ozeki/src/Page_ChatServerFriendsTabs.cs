/*
 * Builds a two-level tab view of friendship data. A top tab strip holds Relay and Client tabs, and
 * each of these holds a full-page, left-side tab strip with a friendships page and a friends page.
 * Each inner tab is set to full height so its page fills the area beside the left tabs. Both
 * helpers run in the constructor, so the Relay tab comes first.
 */
using System.Linq.Expressions;

namespace Ozeki
{
    class Page_ChatServerFriendsTabs : OzGPC_TabControl
    {
        public Page_ChatServerFriendsTabs() : base(TabPosition.Top)
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            addTabPage_FriendshipsAtRelay();
            addTabPage_FriendshipsAtClient();
        }

        private void addTabPage_FriendshipsAtRelay()
        {
            // A left-side, full-page strip for the relay pages, set to the full width of its
            // parent tab.
            var relayTabs = new OzGPC_TabControl(TabPosition.Left, OzGPC_TabControl.TabControlStyle.Fullpage);
            relayTabs.CSS.Box.Width = "100%";
            this.CSSUpdate();
            
            // Friendships and friends at domains are separate pages, each in its own inner tab
            // whose height is 100% so the page fills the tab.
            var friendshipAtRelay = new Page_ChatServer_FriendshipsAtDomains();
            var tab_friendshipAtRelay = new OzGPC_TabItem("Friendhsips at relay", friendshipAtRelay);
            tab_friendshipAtRelay.CSS.Box.Height = "100%";
            tab_friendshipAtRelay.CSSUpdate();
            relayTabs.AddTab(tab_friendshipAtRelay);

            var friendsAtRelay = new Page_ChatServer_FriendsAtDomains();
            var tab_friendsAtRelay = new OzGPC_TabItem("Friends at relay", friendsAtRelay);
            tab_friendsAtRelay.CSS.Box.Height = "100%";
            tab_friendsAtRelay.CSSUpdate();
            relayTabs.AddTab(tab_friendsAtRelay);

            var relayTabItem = new OzGPC_TabItem("Relay", relayTabs);
            this.AddTab(relayTabItem);
        }

        private void addTabPage_FriendshipsAtClient()
        {
            // Same structure as the relay group, but using the client-side pages.
            var clientTabs = new OzGPC_TabControl(TabPosition.Left, OzGPC_TabControl.TabControlStyle.Fullpage);
            clientTabs.CSS.Box.Width = "100%";
            this.CSSUpdate();

            var friendshipAtClient = new Page_ChatServer_FriendshipsAtClient();
            var tab_friendshipAtClient = new OzGPC_TabItem("Friendhsips at client", friendshipAtClient);
            tab_friendshipAtClient.CSS.Box.Height = "100%";
            tab_friendshipAtClient.CSSUpdate();
            clientTabs.AddTab(tab_friendshipAtClient);

            var friendsAtClient = new Page_ChatServer_FriendsAtClient();
            var tab_friendsAtClient = new OzGPC_TabItem("Friends at client", friendsAtClient);
            tab_friendsAtClient.CSS.Box.Height = "100%";
            tab_friendsAtClient.CSSUpdate();
            clientTabs.AddTab(tab_friendsAtClient);

            var clientTabItem = new OzGPC_TabItem("Client", clientTabs);
            this.AddTab(clientTabItem);
        }
    }
}
