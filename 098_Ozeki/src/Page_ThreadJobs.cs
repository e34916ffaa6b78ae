/*
 * Full-size list that shows the thread performance manager's grid admin view. setup sizes the list
 * to 100% before the grid is added.
 */
using System.Linq.Expressions;

namespace Ozeki
{
	[OzA_Icon("Page_Engine_icon.svg")]
	[OzA_NiceTypeName("Engine")]
	[OzA_Description("Message dispatcher")]
	public class Page_ThreadJobs : OzGPC_List
	{
		public Page_ThreadJobs():base()
		{
			setup();
			var grid = OzThreadPerformanceManager.Instance.Admin(OzAdminType.Grid);
			Add(grid);
		}

		private void setup()
		{	
			CSS.Box.Height = "100%";
			CSS.Box.Width = "100%";
			CSSUpdate();
		}
	}
}
