/*
 * A small memory entry: a line chart bound to the total RAM data set with a Memory row beside it.
 * Its Content is the full RAM performance panel.
 */
namespace Ozeki
{
using System;

public class OzGPC_Ram_Icon: OzGPC_PerformanceEntry_LineChart
{
	#region members

	OzGPC_SystemData data;

	#endregion

	#region constructors

	public OzGPC_Ram_Icon()
	{
		AddClass("SystemIcon");
		LineChart.CSS.Background.Image = "url('GridBehindGraph_icon.svg')";
		LineChart.CSSUpdate();

		data = new OzGPC_SystemData("Memory");
		data.SystemInfo.Class = "SystemInfoLittleChart";
		HorizontalList.Add(data);
		LineChart.Data.SetData(OzSystemInformationManager_Ram.TotalChartDataSet);

		Content = new OzGPC_RAM_Performance();
	}

	#endregion

	#region methods

	public override void Update(bool refresh)
	{
		// ChartUpdate runs only on refresh. Content must stay an OzGPC_Performance, or the cast
		// below throws. UpdateEnable decides whether the panel's rows change, while the Memory row
		// is rewritten on every call.
		if (refresh)
			ChartUpdate();
		
		((OzGPC_Performance)Content).Update(UpdateEnable, refresh);
		data.SetInfo(OzSystemInformationManager_Ram.MemoryData, refresh);
	}

	public override void Dispose()
	{
		if (IsDisposed)
			return;

		lock(SYNC)
		{
			if (IsDisposed)
				return;
			
			if (data != null)
			{
				data.Dispose();
				data = null;
			}

			base.Dispose();
		}
	}
	#endregion
}
}
