/*
 * Builds the system-wide CPU panel: a title with the processor name, a percent line chart on the
 * shared total CPU data set, and a block of data rows. The constructor lays out the widgets.
 * GetDataList creates the rows and keeps the live ones in fields, and a closing Update(true,
 * false) fills them. Later Update calls refresh the chart and rewrite the five live rows. Dispose
 * releases them under SYNC and nulls each field.
 */
namespace Ozeki
{
public class OzGPC_CPU_Total_Performance: OzGPC_Performance
{
	#region members

	/// <summary>
	/// Kept as a field so Update can call Refresh on it and Dispose can release it.
	/// </summary>
	private OzGPC_LineChart lineChart = null;

	/// <summary>
	/// These are the rows whose values change: Update rewrites them and Dispose frees them. The
	/// static rows built in GetDataList are not stored here.
	/// </summary>
	private OzGPC_SystemData utilizationData = null;
	private OzGPC_SystemData upTimeData = null;

	private OzGPC_SystemData processesData = null;
	private OzGPC_SystemData threadData = null;
	private OzGPC_SystemData handleData = null;

	#endregion

	#region constructors

	public OzGPC_CPU_Total_Performance()
	{
		ItemDistance = "5px";
		CSS.Box.Width = "100%";
		
		CSSUpdate();

		var title1_L = new OzGPC_Label("System CPU");
			title1_L.Class = "ChartTitle";
		
		var titleList = new OzGPC_List() {  Orientation = OzListItemType.Vertical, ItemDistance = "0" };
		titleList.AddClass("ChartTitleList");
		titleList.Add(title1_L);

		var cpuName = new OzGPC_Label(OzCPUInformationProvider.Instance.Name);
		cpuName.Class = "SysName";
		titleList.Add(cpuName);
		Add(titleList, "100%", "auto");


		var percentChartData = new LineChartData();
		// With ScaleOverride on, the y axis starts at 0 and has 10 steps of width 10, so it runs
		// from 0 to 100, matching a percentage.
		percentChartData.Options.ScaleStepWidth = 10;
		percentChartData.Options.ScaleStartValue = 0;
		percentChartData.Options.ScaleOverride = true;
		percentChartData.Options.ScaleSteps = 10;
		percentChartData.MaxCount = OzSystemInformationManager.ChartMaxCount;
		percentChartData.Options.ShowTooltips = false;

		var dataSet = OzSystemInformationManager_Cpu.TotalChartDataSet;
		lineChart = new OzGPC_LineChart(percentChartData);
		lineChart.Data.SetData(dataSet);
		lineChart.CSS.Box.Width = "1000px";
		lineChart.CSS.Box.Height = "150px";
		lineChart.CSSUpdate();
		
		Add(lineChart, "100%", "auto");
		
		// GetDataList must run before Update because it creates the row fields that Update writes
		// to. In the reverse order Update would hit null fields.
		Add(GetDataList(), "100%", "auto");

		// An update flag of true fills the rows at once, and a refresh flag of false skips
		// lineChart.Refresh on first build.
		Update(true, false);
	}


	OzGPC_List GetDataList()
	{
		var leftColumn = new OzGPC_List() { Orientation = OzListItemType.Vertical };
		var rightColumn = new OzGPC_List() { Orientation = OzListItemType.Vertical };

		var infoList11 = new OzGPC_List() { Orientation = OzListItemType.Horizontal};
		var infoList12 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
		var infoList13 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };

		var infoList21 = new OzGPC_List() { Orientation = OzListItemType.Horizontal};

		// Two vertical columns of paired horizontal rows, capped at 600px wide and marked
		// responsive.
		var mainList = new OzGPC_List() { Orientation = OzListItemType.Vertical, IsResponsive = true, CSS = { Box = { MaxWidth = "600px" } } };
		mainList.CSSUpdate();


		utilizationData = new OzGPC_SystemData("Utilization");
		infoList11.Add(utilizationData);

		upTimeData = new OzGPC_SystemData("Up time");
		infoList11.Add(upTimeData);
		
		processesData = new OzGPC_SystemData("Processes");
		infoList12.Add(processesData);

		threadData = new OzGPC_SystemData("Threads");
		infoList12.Add(threadData);

		handleData = new OzGPC_SystemData("Handles");
		infoList13.Add(handleData);

		// Cores, logical processors and address width are set once with refresh false and kept
		// only as locals, so Update never touches them.
		var cores = new OzGPC_SystemData("Cores");
		cores.SetInfo(OzSystemInformationManager_Cpu.NumberOfCoreData, false);
		infoList13.Add(cores);

		var logicalProcessorsData = new OzGPC_SystemData("Logical processors");
		logicalProcessorsData.SetInfo(OzSystemInformationManager_Cpu.NumberOfLogicalData, false);
		infoList21.Add(logicalProcessorsData);

		var addressWidthData = new OzGPC_SystemData("Address width");
		addressWidthData.SetInfo(OzSystemInformationManager_Cpu.AddressWidth, false);
		infoList21.Add(addressWidthData);


		leftColumn.Add(infoList11, "100%", "auto");
		leftColumn.Add(infoList12, "100%", "auto");
		
		rightColumn.Add(infoList13, "100%", "auto");
		rightColumn.Add(infoList21, "100%", "auto");


		leftColumn.Class = "SystemDataList";
		rightColumn.Class = "SystemDataList";

		mainList.Add(leftColumn, "100%", "auto");
		mainList.Add(rightColumn, "100%", "auto");
		mainList.Class = "SystemDataList";

		
		return mainList;
	}



	#endregion

	#region methods

	/// <summary>
	/// Update panel
	/// </summary>
	public override void  Update(bool update, bool refresh)
	{
		// When update is false nothing happens. The chart is refreshed only when refresh is also
		// true, and that happens before the rows are rewritten.
		if(update)
		{
			if(refresh)
			{
				lineChart.Refresh();
			}

			utilizationData.SetInfo(OzSystemInformationManager_Cpu.CPU_Data, refresh);
			upTimeData.SetInfo(OzSystemInformationManager_Cpu.UpTimeData, refresh);
			
			processesData.SetInfo(OzSystemInformationManager_Cpu.ProcessesData, refresh);
			threadData.SetInfo(OzSystemInformationManager_Cpu.ThreadData, refresh);
			handleData.SetInfo(OzSystemInformationManager_Cpu.HandleData, refresh);
		}
	}


	public override void Dispose()
	{
		// IsDisposed is tested again inside the SYNC lock, so a caller that waited while another
		// thread disposed returns without releasing the fields twice. Update must not run after
		// this, because it dereferences these fields without null checks.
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

			
			if(threadData != null)
			{
				threadData.Dispose();
				threadData = null;
			}

			if(handleData != null)
			{
				handleData.Dispose();
				handleData = null;
			}


			if(upTimeData != null)
			{
				upTimeData.Dispose();
				upTimeData = null;
			}
			
			if(processesData != null)
			{
				processesData.Dispose();
				processesData = null;
			}


			if(lineChart != null)
			{
				lineChart.Dispose();
				lineChart = null;
			}

			if(utilizationData != null)
			{
				utilizationData.Dispose();
				utilizationData = null;
			}


			base.Dispose();
		}
	}

	#endregion
}
}
