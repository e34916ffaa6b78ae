/*
 * Shows the application's own physical memory use. There is a fixed 0 to 100 percent chart and a
 * trend chart, both bound to the same app RAM data set, followed by three lines of process memory
 * figures. The constructor builds the titles and charts, GetDataList creates the nine row widgets
 * and keeps them in fields, and Update(true, false) fills them. Each later Update refreshes both
 * charts when asked and rewrites every row from OzSystemInformationManager_Ram. Dispose releases
 * the charts and rows under SYNC.
 */
namespace Ozeki
{
using Ozeki.GPCCore;
using Ozeki.GPCServerComponents;



public class OzGPC_RAM_App_Performance: OzGPC_List
{
	#region members
	
	/// <summary>
	/// The percent chart and the trend chart share one data set; only their chart options differ.
	/// </summary>
	OzGPC_LineChart lineChart = null;
	OzGPC_LineChart trendChart = null;

	/// <summary>
	/// Nine rows, three per horizontal line, rewritten by every Update call whose update flag is
	/// true.
	/// </summary>
	OzGPC_SystemData nonpagedSystemMemorySize = null;
	OzGPC_SystemData pagedSystemMemorySize = null;
	OzGPC_SystemData pagedSystemMemorySize64 = null;
	OzGPC_SystemData peakPagedMemorySize64 = null;
	OzGPC_SystemData peakVirtualMemorySize64 = null;
	OzGPC_SystemData peakWorkingSet64 = null;
	OzGPC_SystemData privateMemorySize64 = null;
	OzGPC_SystemData virtualMemorySize64 = null;
	OzGPC_SystemData workingSet64 = null;

	#endregion

	#region constructors

	public OzGPC_RAM_App_Performance()
	{
		Orientation = OzListItemType.Vertical_Stretched;
		// Titles, charts and the data block stack vertically with 5px between them.
		ItemDistance = "5px";

		var percentChartData = new LineChartData();
		// ScaleOverride with a start of 0 and 10 steps of 10 fixes the axis at 0 to 100 for the
		// percentage view.
		percentChartData.Options.ScaleStepWidth = 10;
		percentChartData.Options.ScaleStartValue = 0;
		percentChartData.Options.ScaleOverride = true;
		percentChartData.Options.ScaleSteps = 10;
		percentChartData.MaxCount = OzSystemInformationManager.ChartMaxCount;
		percentChartData.Options.ShowTooltips = false;

		var dataSet = OzSystemInformationManager_Ram.AppChartDataSet;

		
		lineChart = new OzGPC_LineChart(percentChartData);
		lineChart.Data.SetData(dataSet);
		lineChart.CSS.Box.Width = "1000px";
		lineChart.CSS.Box.Height = "150px";
		lineChart.CSSUpdate();

		
		// Built with null chart data, then bound to the same data set as lineChart. Unlike the
		// percent chart it gets no fixed scale settings, and its MaxCount is 60 instead of
		// ChartMaxCount.
		trendChart = new OzGPC_LineChart(null);
		trendChart.Data.SetData(dataSet);
		trendChart.CSS.Box.Width = "1000px";
		trendChart.CSS.Box.Height = "150px";
		trendChart.CSSUpdate();
		trendChart.Data.MaxCount = 60;
		trendChart.Data.Options.ShowTooltips = false;

		
		// The brand name goes into both chart titles.
		string brandName = Labeling.BrandName;
		var percentTitle = new OzGPC_Label("Physical memory usage of " + brandName + " (%)");
			percentTitle.Class = "ChartTitle";
		
		// The total RAM capacity label sits beside the percent title in one horizontal title list.
		var memory = new OzGPC_Label(OzSystemInformationManager_Ram.RamCapacityLabel);
			memory.Class = "RamSize";

		var percentTitleList = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
		percentTitleList.AddClass("ChartTitleList");
		percentTitleList.Add(percentTitle);
		percentTitleList.Add(memory);

		var trendTitle = new OzGPC_Label("Physical memory usage of " + brandName + " (trend)");
			trendTitle.Class = "ChartTitle";
		
		Add(percentTitleList, "100%", "auto");
		Add(lineChart, "100%", "auto");

		Add(trendTitle);
		Add(trendChart, "100%", "auto");
		
		Add(GetDataList(), "100%", "auto");

		// Fills the rows immediately. A refresh flag of false leaves both charts unrefreshed on
		// first build.
		Update(true, false);
	}


	OzGPC_List GetDataList()
	{
		// Three horizontal lines of three rows each, capped at 700px wide and marked responsive.
		var rootList = new OzGPC_List() { Orientation = OzListItemType.Vertical, IsResponsive = true, CSS = { Box = { MaxWidth = "700px" } } };
		rootList.CSSUpdate();

		var infoList1 = new OzGPC_List() { Orientation = OzListItemType.Horizontal};
		var infoList2 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
		var infoList3 = new OzGPC_List() { Orientation = OzListItemType.Horizontal };

		

		nonpagedSystemMemorySize = new OzGPC_SystemData("Nonpaged system memory size");
		infoList1.Add(nonpagedSystemMemorySize);

		pagedSystemMemorySize = new OzGPC_SystemData("Paged system memory size");
		infoList1.Add(pagedSystemMemorySize);

		pagedSystemMemorySize64 = new OzGPC_SystemData("Paged system memory size");
		infoList1.Add(pagedSystemMemorySize64);


		peakPagedMemorySize64 = new OzGPC_SystemData("Peak paged memory size");
		infoList2.Add(peakPagedMemorySize64);

		peakVirtualMemorySize64 = new OzGPC_SystemData("Peak virtual memory size");
		infoList2.Add(peakVirtualMemorySize64);

		peakWorkingSet64 = new OzGPC_SystemData("Peak working set");
		infoList2.Add(peakWorkingSet64);


		privateMemorySize64 = new OzGPC_SystemData("Private memory size");
		infoList3.Add(privateMemorySize64);

		virtualMemorySize64 = new OzGPC_SystemData("Virtual memory size");
		infoList3.Add(virtualMemorySize64);

		workingSet64 = new OzGPC_SystemData("Working set");
		infoList3.Add(workingSet64);

			
		// Lines appear in the order added: nonpaged and paged sizes first, then the peak values,
		// then private, virtual and working set.
		rootList.Add(infoList1, "100%", "auto");
		rootList.Add(infoList2, "100%", "auto");
		rootList.Add(infoList3, "100%", "auto");
		
		rootList.Class = "SystemDataList";
		
		return rootList;
	}



	#endregion

	#region methods

	/// <summary>
	/// Update panel
	/// </summary>
	public void  Update(bool update, bool refresh)
	{
		// Unlike the sibling panels this is not an override, and OzGPC_RAM_Performance calls it
		// directly. When update is false nothing changes. When refresh is true both charts refresh
		// before the nine rows are rewritten, each row receiving the same refresh flag.
		if(update)
		{
			if(refresh)
			{
				lineChart.Refresh();
				trendChart.Refresh();
			}

			nonpagedSystemMemorySize.SetInfo(OzSystemInformationManager_Ram.NonPagedSystemMemorySize, refresh);
			pagedSystemMemorySize.SetInfo(OzSystemInformationManager_Ram.PagedSystemMemorySize, refresh);
			pagedSystemMemorySize64.SetInfo(OzSystemInformationManager_Ram.PagedSystemMemorySize64, refresh);

			peakPagedMemorySize64.SetInfo(OzSystemInformationManager_Ram.PeakPagedMemorySize64, refresh);
			peakVirtualMemorySize64.SetInfo(OzSystemInformationManager_Ram.PeakVirtualMemorySize64, refresh);
			peakWorkingSet64.SetInfo(OzSystemInformationManager_Ram.PeakWorkingSet64, refresh);

			privateMemorySize64.SetInfo(OzSystemInformationManager_Ram.PrivateMemorySize64, refresh);
			virtualMemorySize64.SetInfo(OzSystemInformationManager_Ram.VirtualMemorySize64, refresh);
			workingSet64.SetInfo(OzSystemInformationManager_Ram.WorkingSet64, refresh);
		}
	}


	public override void Dispose()
	{
		// IsDisposed is checked before and inside SYNC, so a caller that waited while another
		// thread disposed returns at once. The charts go first, then all nine rows, each nulled so
		// a second pass skips it. After this, Update would dereference null fields.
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

			if(lineChart != null)
			{
				lineChart.Dispose();
				lineChart = null;
			}
			
			if(trendChart != null)
			{
				trendChart.Dispose();
				trendChart = null;
			}


			if(nonpagedSystemMemorySize != null)
			{
				nonpagedSystemMemorySize.Dispose();
				nonpagedSystemMemorySize = null;
			}

			if(pagedSystemMemorySize != null)
			{
				pagedSystemMemorySize.Dispose();
				pagedSystemMemorySize = null;
			}

			if(pagedSystemMemorySize64 != null)
			{
				pagedSystemMemorySize64.Dispose();
				pagedSystemMemorySize64 = null;
			}

			if(peakPagedMemorySize64 != null)
			{
				peakPagedMemorySize64.Dispose();
				peakPagedMemorySize64 = null;
			}

			if(peakVirtualMemorySize64 != null)
			{
				peakVirtualMemorySize64.Dispose();
				peakVirtualMemorySize64 = null;
			}

			if(peakWorkingSet64 != null)
			{
				peakWorkingSet64.Dispose();
				peakWorkingSet64 = null;
			}

			if(privateMemorySize64 != null)
			{
				privateMemorySize64.Dispose();
				privateMemorySize64 = null;
			}

			if(virtualMemorySize64 != null)
			{
				virtualMemorySize64.Dispose();
				virtualMemorySize64 = null;
			}

			if(workingSet64 != null)
			{
				workingSet64.Dispose();
				workingSet64 = null;
			}

			base.Dispose();
		}
	}

	#endregion
}
}
