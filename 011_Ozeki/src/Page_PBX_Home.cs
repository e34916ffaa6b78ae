/*
 * Home navigation panel, stored client side. It holds four icon nodes: extensions, outside lines,
 * dial plan and calls. Each node wraps its own page object, created when the panel is constructed.
 */
namespace Ozeki
{
    public class Page_PBX_Home : OzGPC_NavigationPanelWithIcons
	{
		#region Constants
		/// <summary>
		/// Must equal PBXPanelHomeID in OzAppPbx, because the Connections tab links put this ID
		/// before "_SelectedPanel=" to choose a node.
		/// </summary>
		public const string PAGE_ID = "PBX_Home_NavigationPanel";
		#endregion Constants

		public Page_PBX_Home() : base(OzContentStoreMode.ClientSide)
		{
			ID = PAGE_ID;

			Add_Extensions();
			Add_OutsideLines();
			Add_DialPlan();
			Add_Calls();
		}

		private void Add_Extensions()
		{
			// The header is the panel name that tab links select, so it must stay equal to
			// OzAppPbx.PageName_Extensions; the same holds for the other three headers.
			string header		= @"Extensions";
			string description	= @"Add desktop phones, softphones, and apps, such as an IVR";

			Page_Pbx_Extensions page = new Page_Pbx_Extensions();
			AddNode(CreatePanelNode(header, description, "ozpbx-extension-type-icon.svg", page));
		}

		private void Add_OutsideLines()
		{
			string header		= @"Outside lines";
			string description	= @"Connect your system to the public telephone network";

			Page_Pbx_OutsideLines page	= new Page_Pbx_OutsideLines();
			AddNode(CreatePanelNode(header, description, "oz-outside-line-icon.svg", page));
		}

		private void Add_DialPlan()
		{
			string header		= @"Dial plan";
			string description	= @"Setup rules to manage which phone will ring on an incoming call";

			Page_PBX_DialPlan page = new Page_PBX_DialPlan();
			AddNode(CreatePanelNode(header, description, "Page_Routing_icon.svg", page));
		}

		private void Add_Calls()
		{
			string header		= @"Calls";
			string description	= @"View calls in progress and check out the call history of your PBX";

			Page_Pbx_Calls page = new Page_Pbx_Calls();
			AddNode(CreatePanelNode(header, description, "OzTelephone_TypeIcon.svg", page));
		}
	}
}
