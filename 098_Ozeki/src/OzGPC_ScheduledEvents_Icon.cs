/*
 * A small scheduled-events entry. The inherited horizontal list is cleared and refilled with a
 * clock image and a label row, and Content is the heartbeat entry grid with its filter checkboxes
 * hidden.
 */
namespace Ozeki
{
public class OzGPC_ScheduledEvents_Icon: OzGPC_PerformanceEntry_LineChart
{
	#region constructors

	public OzGPC_ScheduledEvents_Icon()
	{
		AddClass("SystemIcon");

		HorizontalList.Clear(false);

		var image = new OzGPC_Image("Clock_TypeIcon.svg", "details");
		image.CSS.Box.MinWidth = "50px";
		image.CSS.Box.MinHeight = "30px";
		image.CSSUpdate();
		
		image.Class = "LittleChart";

		HorizontalList.Add(image, "auto", "30px");

		var data = new OzGPC_SystemData("Scheduled events");
		data.SystemInfo.Class = "SystemInfoLittleChart";
		HorizontalList.Add(data);

		// If Admin returns anything other than this grid type, the as cast yields null and the
		// next line throws.
		var grid = OzHeartBeatEntryManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzHeartBeatEntry>;
		grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;

		Content = grid;
	}

	#endregion
}
}
