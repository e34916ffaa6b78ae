/*
 * Full-size list page holding the grid admin view of OzThreadPerformanceManager. The attributes
 * give its icon, display name and description.
 */
using Ozeki.Admin.Status;
using Ozeki.Gui;

namespace Ozeki
{
	[OzA_Icon("Page_Engine_icon.svg")]
	[OzA_NiceTypeName("Engine")]
	[OzA_Description("Message dispatcher")]
	public class Page_ThreadJobs : OzGPC_List
	{
		//---------------------------------------------------------------
		public Page_ThreadJobs()
		//---------------------------------------------------------------
		{
			// The list's size is set before the grid is added.
			setup();

			OzGPC gpc = OzThreadPerformanceManager.Instance.Admin(OzAdminType.Grid);

			Add(gpc);
		}

		private void setup()
		{
			CSS.Box.Height = "100%";
			CSS.Box.Width = "100%";
            CSSUpdate();
		}
	}
}
