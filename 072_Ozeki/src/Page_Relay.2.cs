/*
 * Two-tab relay page: a log viewer on the relay controller's log source, and the grid of serviced
 * domain controllers. Both tabs are set to full height.
 */
namespace Ozeki
{
	[OzA_NiceTypeName("Relay"), OzA_Description("View the events in your message relay"), OzA_Icon("MessageSettings_top_menu.svg")]
	public class Page_Relay : OzGPC_TabControl
	{
		public Page_Relay()
			: base()
		{
			CSS.Box.Width = "100%";
			CSSUpdate();

			AddTab(createTab_Events());
			AddTab(createTab_Domains());
		}

		OzGPC_TabItem createTab_Events()
		{
			var gpc    = new OzGPC_Logviewer(OzRelayController.Instance.LogSource);
			var tabItem = new OzGPC_TabItem("Events", gpc) { CSS = { Box = { Height = "100%" } } };
			tabItem.CSSUpdate();
			return tabItem;
		}

		OzGPC_TabItem createTab_Domains()
		{
			var gpc    = OzServicedDomainControllerManager.Instance.Admin(OzAdminType.Grid);
			var tabItem = new OzGPC_TabItem("Registered domains", gpc) { CSS = { Box = { Height = "100%" } } };
			tabItem.CSSUpdate();
			return tabItem;
		}
	}
}
