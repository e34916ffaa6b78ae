/*
 * Builds a CPU panel for the application's own process. It shows a title row with the brand and
 * process name, a percentage chart with a fixed 0-100 axis, a trend chart and three columns of
 * values. Both charts draw the same dataset from OzSystemInformationManager_Cpu. Update copies
 * current usage, average, handle count and thread count into the value widgets, which GetDataList
 * creates, so the constructor calls GetDataList before its first Update. Dispose releases the
 * charts and value widgets under the SYNC lock.
 */
using System;

namespace Ozeki
{
	public class OzGPC_CPU_App_Performance : OzGPC_List
	{
		/// <summary>
		/// Both charts and the four value widgets below are kept as fields so Update can fill them
		/// and Dispose can release them.
		/// </summary>
		private OzGPC_LineChart lineChart=null;
		private OzGPC_LineChart trendChart=null;
		private OzGPC_SystemData processPercent;
		private OzGPC_SystemData handleData;
		private OzGPC_SystemData threadsData;
		private OzGPC_SystemData avgPercent;

		public OzGPC_CPU_App_Performance():base()
		{
			ItemDistance = "5px";
			CSS.Box.Width = "100%";
			CSSUpdate();
			
			OzGPC_List titleList =new OzGPC_List { Orientation = OzListItemType.Horizontal };
			titleList.AddClass("ChartTitleList");
			string brand = Labeling.BrandName;
			var chartTitle = new OzGPC_Label("CPU usage of " + brand + " (%)");
			chartTitle.Class = "ChartTitle";
			titleList.Add(chartTitle);
			
			string processName = OzCPUInformationProvider.Instance.Name;
			var processNameLabel = new OzGPC_Label(processName);
			processNameLabel.Class = "SysName";
			titleList.Add(processNameLabel);
			
			titleList.CSS.Box.Height = "auto";
			titleList.CSSUpdate();
			// Fixed scale of 10 steps of 10 starting at 0, so the axis always spans 0 to 100
			// percent.
			LineChartData dataForPercent = new LineChartData();
			dataForPercent.Options.ScaleStepWidth = 10;
			dataForPercent.Options.ScaleStartValue = 0;
			dataForPercent.Options.ScaleOverride = true;
			dataForPercent.Options.ScaleSteps = 10;
			dataForPercent.MaxCount = OzSystemInformationManager.ChartMaxCount;
			dataForPercent.Options.ShowTooltips = false;
			var chartDataSet = OzSystemInformationManager_Cpu.AppChartDataSet;
			lineChart = new OzGPC_LineChart(dataForPercent);
			lineChart.Data.SetData(chartDataSet);
			lineChart.CSS.Box.Width = "1000px";
			lineChart.CSS.Box.Height = "150px";
			lineChart.CSSUpdate();

			// Created with null options, so none of the fixed-scale settings used for lineChart
			// apply. It shares the same dataset and only gets MaxCount and the tooltip setting
			// afterwards.
			trendChart = new OzGPC_LineChart(null);
			trendChart.Data.SetData(chartDataSet);
			trendChart.CSS.Box.Width = "1000px";
			trendChart.CSS.Box.Height = "150px";
			trendChart.CSSUpdate();
			trendChart.Data.MaxCount = OzSystemInformationManager.ChartMaxCount;
			trendChart.Data.Options.ShowTooltips = false;

			Add(titleList, "100%", "auto");
			Add(lineChart,"100%","auto");
			var trendChartTitle = new OzGPC_Label("CPU usage of " + brand + " (trend)");
			trendChartTitle.Class = "ChartTitle";
			Add(trendChartTitle);
			Add(trendChart, "100%", "auto");

			// GetDataList receives the brand string as its process name, while the title row shows
			// the name from OzCPUInformationProvider.
			var dataList = GetDataList(brand);
			Add(dataList, "100%","auto");

			// First fill with update true and refresh false: the values are set and the charts are
			// not refreshed during construction.
			Update(true, false);
		}

		private OzGPC_List GetDataList(string processname)
		{
			OzGPC_List firstColumn = new OzGPC_List { Orientation = OzListItemType.Vertical };
			OzGPC_List secondColumn = new OzGPC_List { Orientation = OzListItemType.Vertical };
			OzGPC_List thirdColumn =new OzGPC_List { Orientation = OzListItemType.Vertical };
			// Three vertical columns side by side in a responsive row capped at 600px. The entries
			// rotate across the columns: ID and average in the first, name and handle count in the
			// second, CPU usage and thread count in the third.
			var columns = new OzGPC_List{Orientation=OzListItemType.Horizontal,IsResponsive=true,CSS={Box={MaxWidth="600px"}}};
			columns.CSSUpdate();

			OzGPC_SystemData processIdData = new OzGPC_SystemData("Process ID");
			// Process ID and name are set once here. Only the four widget fields are refreshed
			// later by Update.
			processIdData.SetInfo(OzSystemInformationManager_Cpu.ProcessID, false);
			firstColumn.Add(processIdData);
			OzGPC_SystemData processNameData = new OzGPC_SystemData("Process name");
			processNameData.SetInfo(processname, false);
			secondColumn.Add(processNameData);
			processPercent = new OzGPC_SystemData("CPU usage");
			thirdColumn.Add(processPercent);
			avgPercent = new OzGPC_SystemData("Average CPU");
			firstColumn.Add(avgPercent);
			handleData = new OzGPC_SystemData("Handle count");
			secondColumn.Add(handleData);
			threadsData = new OzGPC_SystemData("Threads count");
			thirdColumn.Add(threadsData);

			columns.Add(firstColumn, "100%", "auto");
			columns.Add(secondColumn, "100%", "auto");
			columns.Add(thirdColumn, "100%", "auto");
			columns.Class = "SystemDataList";
			return columns;
		}

		/// <summary>
		/// With update false nothing happens. With refresh true both charts are refreshed, and the
		/// flag is also passed to every SetInfo call.
		/// </summary>
		public void Update(bool update, bool refresh)
		{
			if (!update)
				return;
			if(refresh){
				lineChart.Refresh();
				trendChart.Refresh();
			}
			processPercent.SetInfo(OzSystemInformationManager_Cpu.ProcessPercent, refresh);
			avgPercent.SetInfo(OzSystemInformationManager_Cpu.AvgPercent,refresh);
			handleData.SetInfo(OzSystemInformationManager_Cpu.App_HandleData, refresh);
			threadsData.SetInfo(OzSystemInformationManager_Cpu.App_ThreadsData, refresh);
		}

		/// <summary>
		/// Joins days, hours, minutes and milliseconds with colons, each padded by Modify. For
		/// example, 1 day, 2 h, 3 min and 45 ms gives "01:02:03:45".
		/// </summary>
		private string GetTimeSpan(TimeSpan span)
		{
			string returnValue = string.Empty;

			returnValue += Modify(span.Days) + ":";
			returnValue += Modify(span.Hours) + ":";
			returnValue += Modify(span.Minutes) + ":";
			returnValue += Modify(span.Milliseconds);

			return returnValue;
		}

		/// <summary>
		/// Adds a leading zero to values below 10: 7 gives "07", while 42 and 123 are returned
		/// unchanged.
		/// </summary>
		private string Modify(int value)
		{
			if (value < 10)
				return "0" + value.ToString();
			return value.ToString();
		}

		/// <summary>
		/// IsDisposed is checked before and after taking SYNC, so a caller that waited on the lock
		/// returns without disposing twice. Children are disposed and nulled before base.Dispose.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed)
				return;
			lock (SYNC)
			{
				if (IsDisposed)
					return;

				if (lineChart != null)
				{
					lineChart.Dispose();
					lineChart = null;
				}
				if (trendChart != null)
				{
					trendChart.Dispose();
					trendChart = null;
				}
				if (processPercent != null)
				{
					processPercent.Dispose();
					processPercent = null;
				}
				if (handleData != null)
				{
					handleData.Dispose();
					handleData = null;
				}
				if (threadsData != null)
				{
					threadsData.Dispose();
					threadsData = null;
				}
				if (avgPercent != null)
				{
					avgPercent.Dispose();
					avgPercent = null;
				}

				base.Dispose();
			}
		}
	}
}
