using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
	public class Page_ChatServer_Availability : OzGPC_TabControl
	{
		public Page_ChatServer_Availability()
			: base(TabPosition.TopLeft, OzGPC_TabControl.TabControlStyle.Container, OzContentStoreMode.ClientSide)
		{
			CSS.Box.Width = "100%";
			CSS.Box.Height = "100%";
			CSSUpdate();

			var adminType = OzAdminType.ReadOnly_iFrame;

			var tabPageRelay = OzAvailabilityManagerOfRelay.Instance.Admin(adminType);
			AddTab(new OzGPC_TabItem("Relay", tabPageRelay));

			var tabPageClient = OzAvailabilityManagerOfClient.Instance.Admin(adminType);
			AddTab(new OzGPC_TabItem("Client", tabPageClient));
		}
	}
}
