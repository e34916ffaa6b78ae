/*
 * A responsive menu that tags itself with the "bluemainmenu" CSS class and adds BlueMainMenu.css
 * to the head elements its base already supplies, so the class and its stylesheet reach the page
 * together.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_BlueMainMenu : OzGPC_MenuResponsive
	{
		//------------------------------------------------------------		
		public const string MenuClass = "bluemainmenu";
		//------------------------------------------------------------

		protected override List<OzHtmlHead> HeadElements()
		{
			var ret = base.HeadElements();
			ret.Add(new OzHtmlHead_CSS("BlueMainMenu.css"));
			return ret;
		}

		public OzGPC_BlueMainMenu() : base()
		{
			AddClass(MenuClass);
		}
	}
}
