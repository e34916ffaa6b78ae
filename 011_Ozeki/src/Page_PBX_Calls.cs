/*
 * Page with two full-page tabs, stored client side. One tab shows active calls and the other shows
 * call history. Each tab holds its manager's grid admin view with the filter checkboxes hidden.
 */
namespace Ozeki
{
    public class Page_Pbx_Calls : OzGPC_Page
	{
		public Page_Pbx_Calls()
		{
			OzGPC_TabControl tabControl = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide);
            // The content area fills the tab control's height and scrolls when a grid is taller
            // than that.
            tabControl.ContentContainer.CSS.Box.Height = "100%";
            tabControl.ContentContainer.CSS.Box.Overflow = BoxOverflow.Auto;
            tabControl.ContentContainer.CSSUpdate();
			base.Add(tabControl, "100%", "100%");

			createActiveCallsTab(tabControl);
			createCallHistoryTab(tabControl);
		}

		private void createActiveCallsTab(OzGPC_TabControl tabControl)
		{
			// Admin(OzAdminType.Grid) must return an OzGPC_Grid of active calls. If it returns any
			// other type, the as-cast yields null and the next line fails.
			OzGPC_Grid<Ozeki.PBX.OzPbxActiveCall> administrator = Ozeki.PBX.OzPbxActiveCallsManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<Ozeki.PBX.OzPbxActiveCall>;
			administrator.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;

			OzGPC_TabItem tab = new OzGPC_TabItem("Active calls", administrator);
			tabControl.AddTab(tab);
		}

		private void createCallHistoryTab(OzGPC_TabControl tabControl)
		{
			// The same cast rule applies here, with call history entries as the grid type.
			OzGPC_Grid<Ozeki.PBX.OzCallHistoryEntry> administrator = Ozeki.PBX.OzCallHistoryManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<Ozeki.PBX.OzCallHistoryEntry>;
			administrator.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;

			OzGPC_TabItem tab = new OzGPC_TabItem("Call history", administrator);
			tabControl.AddTab(tab);
		}
	}
}
