/*
 * A relay page whose display name, description and icon come from its attributes. It has two tabs:
 * a log viewer bound to the relay controller's log source, and a grid of registered serviced
 * domains. Both tabs are set to full height so their contents fill the page.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Relay")]
    [OzA_Description("View the events in your message relay")]
    [OzA_Icon("MessageSettings_top_menu.svg")]
    public class Page_Relay : OzGPC_TabControl
    {
        public Page_Relay()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            this.AddTab(createTab_Events());
            this.AddTab(createTab_Domains());
        }

        private OzGPC_TabItem createTab_Events()
        {
            var events = new OzGPC_Logviewer(OzRelayController.Instance.LogSource);
            var tabItem = new OzGPC_TabItem("Events", events) { CSS = { Box = { Height = "100%" } } };
            tabItem.CSSUpdate();
            return tabItem;
        }
        
        private OzGPC_TabItem createTab_Domains()
        {
            var domains = OzServicedDomainControllerManager.Instance.Admin(OzAdminType.Grid);
            var tabItem = new OzGPC_TabItem("Registered domains", domains) { CSS = { Box = { Height = "100%" } } };
            tabItem.CSSUpdate();

            return tabItem;
        }
    }
}
