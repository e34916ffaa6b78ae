/*
 * Shows system-wide physical memory: a title with RAM capacity, a 0 to 100 percent chart on the
 * shared total RAM data set, and a vertical list of usage rows. GetDataList creates the in use,
 * available and committed rows as fields, plus an optional slots row. Update rewrites the three
 * field rows and refreshes the chart on request. Dispose releases the rows and the chart under
 * SYNC.
 */
namespace Ozeki
{
using Ozeki.GPCCore;
using Ozeki.GPCServerComponents;



public class OzGPC_RAM_Total_Performance: OzGPC_Performance
{
	
	private OzGPC_LineChart lineChart = null;
	OzGPC_SystemData inuseData = null;
	OzGPC_SystemData available = null;
	OzGPC_SystemData committedData = null;
	
	public OzGPC_RAM_Total_Performance()
	{
		ItemDistance = "5px";

		var title1_L = new OzGPC_Label("System physical memory");
			title1_L.Class = "ChartTitle";
		
		var memory = new OzGPC_Label(OzMemoryInformationProvider.Instance.RamCapacity);
			memory.Class = "RamSize";

		var title1_L_List = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
		title1_L_List.AddClass("ChartTitleList");
		title1_L_List.Add(title1_L);
		title1_L_List.Add(memory);
		Add(title1_L_List, "100%", "auto");


		var type = OzMemoryInformationProvider.Instance.MemoryTypes;
		var capacity = OzMemoryInformationProvider.Instance.Capacity;
		var percentChartData = new LineChartData();
		percentChartData.Options.ScaleStepWidth = 10;
		percentChartData.Options.ScaleStartValue = 0;
		// The axis is fixed: it starts at 0 and has 10 steps of 10, so it runs from 0 to 100.
		percentChartData.Options.ScaleOverride = true;
		percentChartData.Options.ScaleSteps = 10;
		percentChartData.MaxCount = OzSystemInformationManager.ChartMaxCount;
		percentChartData.Options.ShowTooltips = false;

		var dataSet = OzSystemInformationManager_Ram.TotalChartDataSet;
		lineChart = new OzGPC_LineChart(percentChartData);
		lineChart.Data.SetData(dataSet);
		lineChart.CSS.Box.Width = "1000px";
		lineChart.CSS.Box.Height = "150px";
		lineChart.CSSUpdate();
		

		Add(lineChart, "100%", "auto");
		
		Add(GetDataList(), "100%", "auto");

		// Runs after GetDataList so the row fields exist. A refresh flag of false skips the chart
		// refresh.
		Update(true, false);
	}


	OzGPC_List GetDataList()
	{
		var rootList = new OzGPC_List() { Orientation = OzListItemType.Vertical, IsResponsive = true, CSS = { Box = { MaxWidth = "700px" } } };
		rootList.CSSUpdate();

		var infoList = new OzGPC_List() { Orientation = OzListItemType.Vertical};
		
		inuseData = new OzGPC_SystemData("In use");
		infoList.Add(inuseData);

		
		available = new OzGPC_SystemData("Available");
		infoList.Add(available);

		
		// The slots row is added only when SlotsCount is non-zero. It is set once, given a tooltip
		// and not stored, so Update leaves it as it is. With zero slots the list holds just three
		// rows.
		if (OzSystemInformationManager_Ram.SlotsCount != 0)
		{
			var slots = new OzGPC_SystemData("Slots used");
			slots.SetInfo(OzSystemInformationManager_Ram.SlotsData, false);
			OzGPCEx_ToolTip.AddToolTip(slots, OzSystemInformationManager_Ram.SlotsTooltip);
			infoList.Add(slots);
		}


		committedData = new OzGPC_SystemData("Committed");
		infoList.Add(committedData);

		
		rootList.Add(infoList, "100%", "auto");
		rootList.Class = "SystemDataList";
		
		return rootList;
	}


	/// <summary>
	/// Update panel
	/// </summary>
	public override void  Update(bool update, bool refresh)
	{
		// Returns early when update is false. Otherwise the chart refreshes only when refresh is
		// true, and then the three live rows are rewritten.
		if(!update)
		{
			return;
		}
		
		if(refresh)
		{
			lineChart.Refresh();
		}

		inuseData.SetInfo(OzSystemInformationManager_Ram.InUseData, refresh);
		available.SetInfo(OzSystemInformationManager_Ram.Available, refresh);

		committedData.SetInfo(OzSystemInformationManager_Ram.CommittedData, refresh);
	}


	public override void Dispose()
	{
		// IsDisposed is checked before and inside SYNC so that only one caller releases the
		// fields, and each field is nulled after disposal.
		if(IsDisposed)
		{
			return;
		}

		lock(SYNC)
		{
			if(IsDisposed)
			{
				return;
			}

			if(inuseData != null)
			{
				inuseData.Dispose();
				inuseData = null;
			}
			
			if(available != null)
			{
				available.Dispose();
				available = null;
			}

			if(committedData != null)
			{
				committedData.Dispose();
				committedData = null;
			}
			
			if(lineChart != null)
			{
				lineChart.Dispose();
				lineChart = null;
			}
			
			base.Dispose();
		}
	}
}
}
