/*
 * Builds a vertical list page containing the admin view of the shared OzFriendshipManagerOfRelay
 * instance, spanning full width with its height left automatic.
 */
using Ozeki.UI;
using VoIPToDIDControl.GUI;
using Ozeki.Ext.P2P.QuickAccess;
using Ozeki.Ext.P2P;
using Ozeki.Ext.P2P.S2S;

namespace Ozeki {
    public class Page_ChatServer_FriendshipsAtDomains : OzGPC_List {
        public Page_ChatServer_FriendshipsAtDomains() {
            this.Orientation = OzListItemType.Vertical;

            OzGPC admin = OzFriendshipManagerOfRelay.Instance.Admin();
            this.Add(admin, "100%", "auto");
        }
    }
}
