/*
 * Dial plan page. It shows the routing rules whose source is a PBX extension or any-extension, in
 * a grid with form, with a destination combo filter.
 */
namespace Ozeki
{
    public class Page_PBX_DialPlan : OzGPC_List
	{
		public Page_PBX_DialPlan()
		{
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Grid;
            CSSUpdate();

            init();
		}

		private void init()
		{
			Page_Routing_Filtered routes = new Page_Routing_Filtered(x => (x.Source is Ozeki.PBX.IOzPbxExtension) || (x.Source is Ozeki.PBX.OzC_AnyPbxExtension), OzAdminType.GridWithForm);
			routes.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Destination, "- Destination -");

			Add(routes);
		}
	}
}
