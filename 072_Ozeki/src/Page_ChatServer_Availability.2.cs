/*
 * Shows two full-size tabs, Relay and Client, each containing the grid administration view of the
 * matching availability manager.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
	public class Page_ChatServer_Availability : OzGPC_TabControl
	{
		public Page_ChatServer_Availability()
			: base(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
		{
			CSS.Box.Width = "100%";
			CSS.Box.Height = "100%";
			CSSUpdate();

			var adminType = OzAdminType.Grid;

			var tabPageRelay = OzAvailabilityManagerOfRelay.Instance.Admin(adminType);
			AddTab(new OzGPC_TabItem("Relay", tabPageRelay));

			var tabPageClient = OzAvailabilityManagerOfClient.Instance.Admin(adminType);
			AddTab(new OzGPC_TabItem("Client", tabPageClient));
		}
	}
}
