/*
 * The advanced app-store page, a navigation panel with icon nodes in this order: Stores, Products,
 * Offline install and Events. AddPanelNodes sets that order, and the base panel decides when it
 * runs. The constructor sets the full height before calling Refresh.
 */
using System.Linq;

namespace Ozeki
{
    public class Page_AppStore_Advanced : OzGPC_NavigationPanelWithIcons
    {
        public Page_AppStore_Advanced() : base(OzContentStoreMode.ServerSide)
        {
            CSS.Box.Height = "100%";
            Refresh();
        }

        protected override void AddPanelNodes()
        {
            Add_Stores();
            Add_Products();
            Add_Offline();
            Add_Events();
        }

        private void Add_Stores()
        {
            const string title = "Stores";
            const string hint = "Setup store locations...";

            var page = new Page_Stores();

            // Each Add_ method builds its page at once, so every page exists when its node is
            // added rather than when it is first opened.
            AddNode(CreatePanelNode(title, hint, "Cloud_TypeIcon.svg", page));
        }

        private void Add_Products()
        {
            const string title = "Products";
            const string hint = "View all products...";

            var page = new Page_Store_Product();

            AddNode(CreatePanelNode(title, hint, "OzSMSServiceSMPP_Icon.svg", page));
        }

        private void Add_Offline()
        {
            const string title = "Offline";
            const string hint = "Install products without net...";

            var page = new OzGPC_AppStore_InstallOffline();

            AddNode(CreatePanelNode(title, hint, "OzIcon_postal_service/033-forklift.svg", page));
        }

        private void Add_Separator()
        {
            var node = Nodes.LastOrDefault();

            AddSeparatorToNode(node);
        }

        private void Add_Events()
        {
            const string title = "Events";
            const string hint = "View the event log...";

            var page = new OzGPC_StoreEventTabs();

            AddNode(CreatePanelNode(title, hint, "log_icon.png", page));
        }
    }
}
