/*
 * Engine tile: empties the base HorizontalList, adds an engine icon and a "Message engine" label,
 * and uses a Page_Engine as its content.
 */
using System.Linq.Expressions;

namespace Ozeki
{
	public class OzGPC_Engine_Icon : OzGPC_PerformanceEntry_LineChart
	{
		public OzGPC_Engine_Icon():base()
		{
			Class+=" SystemIcon";
			OzGPC_Image icon = new OzGPC_Image("Page_Engine_icon.svg","details");
			icon.CSS.Box.PaddingLeft = "10px";
			icon.CSS.Box.PaddingRight = "10px";
			icon.CSSUpdate();
			OzGPC_SystemData data = new OzGPC_SystemData("Message engine");
			data.SystemInfo.Class = "SystemInfoLittleChart";
			// Clearing first means the list holds only the icon, which is fixed at 30px high, and
			// the label.
			HorizontalList.Clear(false);
			HorizontalList.Add(icon, "auto", "30px");
			HorizontalList.Add(data);
			Content = new Page_Engine();
		}
	}
}
