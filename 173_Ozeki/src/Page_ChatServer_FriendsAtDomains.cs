/*
 * Builds a vertical list page holding the admin view from the shared OzFriendManagerOfRelay
 * instance, at full width with automatic height.
 */
using Ozeki.UI;
using VoIPToDIDControl.GUI;
using Ozeki.Ext.P2P.QuickAccess;
using Ozeki.Ext.P2P;
using Ozeki.Ext.P2P.S2S;

namespace Ozeki {
    public class Page_ChatServer_FriendsAtDomains : OzGPC_List {
        public Page_ChatServer_FriendsAtDomains() {
            this.Orientation = OzListItemType.Vertical;

            OzGPC admin = OzFriendManagerOfRelay.Instance.Admin();
            this.Add(admin, "100%", "auto");
        }
    }
}
