namespace Ozeki
{
/// <summary>
/// Panel with the system-wide CPU chart and a grid of CPU figures; live values are refreshed
/// through Update, static ones are set once in GetDataList.
/// </summary>
public class OzGPC_CPU_Total_Performance: OzGPC_Performance
{
	#region members

	private OzGPC_LineChart lineChart = null;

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
		
		// Applies the width and spacing above before children are added.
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


		var lineChartData1 = new LineChartData();
		// Ten steps of 10 from 0 fix the scale at 0 to 100, so the chart does not rescale with the
		// data.
		lineChartData1.Options.ScaleStepWidth = 10;
		lineChartData1.Options.ScaleStartValue = 0;
		lineChartData1.Options.ScaleOverride = true;
		lineChartData1.Options.ScaleSteps = 10;
		// Caps the number of points kept on the chart at the shared limit.
		lineChartData1.MaxCount = OzSystemInformationManager.ChartMaxCount;
		lineChartData1.Options.ShowTooltips = false;

		var dataSet = OzSystemInformationManager_Cpu.TotalChartDataSet;
		lineChart = new OzGPC_LineChart(lineChartData1);
		lineChart.Data.SetData(dataSet);
		lineChart.CSS.Box.Width = "1000px";
		lineChart.CSS.Box.Height = "150px";
		lineChart.CSSUpdate();
		
		Add(lineChart, "100%", "auto");
		
		Add(GetDataList(), "100%", "auto");

		// Fills the figures once at build time; refresh is false so the chart is not redrawn
		// before it is shown.
		Update(true, false);
	}


	/// <summary>
	/// Builds two columns of figures; the fields it assigns must exist before Update runs, so the
	/// constructor calls it first.
	/// </summary>
	OzGPC_List GetDataList()
	{
		var columList1 = new OzGPC_List() { Orientation = OzListItemType.Vertical };
		var columList2 = new OzGPC_List() { Orientation = OzListItemType.Vertical };

		var infoList11 = new OzGPC_List() { Orientation = OzListItemType.Horizontal};
		var infoList12 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
		var infoList13 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };

		var infoList21 = new OzGPC_List() { Orientation = OzListItemType.Horizontal};

		var mainList2 = new OzGPC_List() { Orientation = OzListItemType.Vertical, IsResponsive = true, CSS = { Box = { MaxWidth = "600px" } } };
		mainList2.CSSUpdate();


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

		var cores = new OzGPC_SystemData("Cores");
		// Core count, logical processors and address width are set once here and are not touched
		// by Update.
		cores.SetInfo(OzSystemInformationManager_Cpu.NumberOfCoreData, false);
		infoList13.Add(cores);

		var logicalProcessorsData = new OzGPC_SystemData("Logical processors");
		logicalProcessorsData.SetInfo(OzSystemInformationManager_Cpu.NumberOfLogicalData, false);
		infoList21.Add(logicalProcessorsData);

		var addressWidthData = new OzGPC_SystemData("Address width");
		addressWidthData.SetInfo(OzSystemInformationManager_Cpu.AddressWidth, false);
		infoList21.Add(addressWidthData);


		columList1.Add(infoList11, "100%", "auto");
		columList1.Add(infoList12, "100%", "auto");
		
		columList2.Add(infoList13, "100%", "auto");
		columList2.Add(infoList21, "100%", "auto");


		columList1.Class = "SystemDataList";
		columList2.Class = "SystemDataList";

		mainList2.Add(columList1, "100%", "auto");
		mainList2.Add(columList2, "100%", "auto");
		mainList2.Class = "SystemDataList";

		
		return mainList2;
	}



	#endregion

	#region methods

	/// <summary>
	/// Update panel
	/// </summary>
	public override void  Update(bool update, bool refresh)
	{
		if(update)
		{
			if(refresh)
			{
				// The chart is redrawn only when refresh is set; the figures below are set on
				// every update.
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
		// Checked again inside the lock so two concurrent callers cannot both dispose the
		// children.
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

			
			// Each field is nulled after disposal so a repeated call skips it.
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


			// Base disposal runs last, after the owned children are released.
			base.Dispose();
		}
	}

	#endregion
}
}
