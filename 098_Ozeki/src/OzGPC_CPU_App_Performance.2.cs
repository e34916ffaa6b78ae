/*
 * Shows how much CPU the application itself uses. It has a title row naming the brand and the CPU,
 * a fixed 0–100 chart and a trend chart that both read the same app data set, and three columns of
 * figures. GetDataList sets the process ID and name once and keeps the four changing figures in
 * fields. Update rewrites those fields from OzSystemInformationManager_Cpu, and Dispose releases
 * the charts and fields under the base lock.
 */
using System;
using Ozeki.Admin;
using Ozeki.Admin.Status;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.Plot;


namespace Ozeki
{
    public class OzGPC_CPU_App_Performance : OzGPC_List
    {
        /// <summary>
        /// Top chart with a fixed scale.
        /// </summary>
        private OzGPC_LineChart lineChart;
        /// <summary>
        /// Trend chart; it reads the same data set as lineChart.
        /// </summary>
        private OzGPC_LineChart lineChart1;

        /// <summary>
        /// Updated by Update; Process ID and name are set only once, in GetDataList.
        /// </summary>
        private OzGPC_SystemData processPercent;
        private OzGPC_SystemData handleData;
        private OzGPC_SystemData threadsData;
        private OzGPC_SystemData avgPercent;

        public OzGPC_CPU_App_Performance()
        {
            this.ItemDistance = "5px";

            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            //-----------------------------
            //TitleList
            //-----------------------------
            OzGPC_List titleList = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            titleList.AddClass("ChartTitleList");
            string appName = Labeling.BrandName;
            // The title uses Labeling.BrandName, not the process name.
            OzGPC_Label cpuName = new OzGPC_Label("CPU usage of " + appName + " (%)") { Class = "ChartTitle" };
            titleList.Add<OzGPC_Label>(cpuName);

            OzGPC_Label sysName = new OzGPC_Label(OzCPUInformationProvider.Instance.Name) { Class = "SysName" };
            titleList.Add<OzGPC_Label>(sysName);
            titleList.CSS.Box.Height = "auto";
            titleList.CSSUpdate();
            //-----------------------------
            //LineChart
            //-----------------------------
            LineChartData lineChartData = new LineChartData();
            // Fixed scale from 0 to 100: it starts at 0 and has 10 steps of 10 each (10 × 10 =
            // 100), with ScaleOverride making the chart use these values.
            lineChartData.Options.ScaleStepWidth = 10;
            lineChartData.Options.ScaleStartValue = 0;
            lineChartData.Options.ScaleOverride = true;
            lineChartData.Options.ScaleSteps = 10;
            // MaxCount is taken from the shared ChartMaxCount setting, so this chart has the same
            // point limit as the trend chart.
            lineChartData.MaxCount = OzSystemInformationManager.ChartMaxCount;
            lineChartData.Options.ShowTooltips = false;

            var chartDataSet = OzSystemInformationManager_Cpu.AppChartDataSet;

            lineChart = new OzGPC_LineChart(lineChartData);
            lineChart.Data.SetData(chartDataSet);
            lineChart.CSS.Box.Width = "1000px";
            lineChart.CSS.Box.Height = "150px";
            lineChart.CSSUpdate();

            //-----------------------------
            //LineChart
            //-----------------------------
            lineChart1 = new OzGPC_LineChart(null);
            lineChart1.Data.SetData(chartDataSet);
            lineChart1.CSS.Box.Width = "1000px";
            lineChart1.CSS.Box.Height = "150px";
            lineChart1.CSSUpdate();
            lineChart1.Data.MaxCount = OzSystemInformationManager.ChartMaxCount;
            lineChart1.Data.Options.ShowTooltips = false;

            this.Add(titleList, "100%");

            this.Add(lineChart, "100%");

            OzGPC_Label trendTitle = new OzGPC_Label("CPU usage of " + appName + " (trend)") { Class = "ChartTitle" };
            this.Add<OzGPC_Label>(trendTitle);


            this.Add(lineChart1, "100%");


            this.Add(GetDataList(appName), "100%");

            // Fills the four changing figures once at construction. refresh is false, so the
            // charts are not refreshed and no redraw is requested.
            Update(true, false);


        }

        /// <summary>
        /// Lays the six figures out as three vertical columns inside a horizontal, responsive row
        /// no wider than 600px. Each column reads from top to bottom: Process ID then Average CPU,
        /// Process name then Handle count, and CPU usage then Threads count.
        /// </summary>
        private OzGPC_List GetDataList(string processname)
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Vertical };
            OzGPC_List list1 = new OzGPC_List() { Orientation = OzListItemType.Vertical };
            OzGPC_List list2 = new OzGPC_List() { Orientation = OzListItemType.Vertical };

            OzGPC_List lists = new OzGPC_List() { Orientation = OzListItemType.Horizontal, IsResponsive = true, CSS = { Box = { MaxWidth = "600px" } } };
            lists.CSSUpdate();

            //processid
            OzGPC_SystemData data1 = new OzGPC_SystemData("Process ID");
            // Process ID and name get no field because they are written only here.
            data1.SetInfo(OzSystemInformationManager_Cpu.ProcessID, false);

            list.Add<OzGPC_SystemData>(data1);

            OzGPC_SystemData data5 = new OzGPC_SystemData("Process name");
            data5.SetInfo(processname, false);

            list1.Add<OzGPC_SystemData>(data5);

            //cpu
            processPercent = new OzGPC_SystemData("CPU usage");
            list2.Add<OzGPC_SystemData>(processPercent);

            //Average CPU
            avgPercent = new OzGPC_SystemData("Average CPU");
            list.Add<OzGPC_SystemData>(avgPercent);

            //Handle count
            handleData = new OzGPC_SystemData("Handle count");
            list1.Add<OzGPC_SystemData>(handleData);

            //Threads count
            threadsData = new OzGPC_SystemData("Threads count");
            list2.Add<OzGPC_SystemData>(threadsData);

            lists.Add(list, "100%");
            lists.Add(list1, "100%");
            lists.Add(list2, "100%");
            lists.Class = "SystemDataList";
            return lists;


        }

        /// <summary>
        /// When update is false nothing happens. Otherwise refresh both redraws the charts and is
        /// passed on to each SetInfo call; with refresh false the figures are set without the
        /// redraw.
        /// </summary>
        public void Update(bool update, bool refresh)
        {

            if (!update)
                return;

            if (refresh)
            {
                lineChart.Refresh();
                lineChart1.Refresh();
            }

            processPercent.SetInfo(OzSystemInformationManager_Cpu.ProcessPercent, refresh);
            avgPercent.SetInfo(OzSystemInformationManager_Cpu.AvgPercent, refresh);
            handleData.SetInfo(OzSystemInformationManager_Cpu.App_HandleData, refresh);
            threadsData.SetInfo(OzSystemInformationManager_Cpu.App_ThreadsData, refresh);
        }



        /// <summary>
        /// Joins days, hours, minutes and milliseconds with colons, each padded by Modify. For
        /// example, 1 day, 2 hours, 30 minutes and 45 ms gives "01:02:30:45".
        /// </summary>
        private string GetTimeSpan(TimeSpan span)
        {
            string time = string.Empty;
            time += $"{Modify(span.Days)}:{Modify(span.Hours)}:{Modify(span.Minutes)}:{Modify(span.Milliseconds)}";
            return time;
        }
        /// <summary>
        /// Values below 10 get a leading zero (7 → "07"); 10 and above are returned as they are
        /// (450 → "450").
        /// </summary>
        private string Modify(int value)
        {
            if (value < 10)
                return "0" + value.ToString();
            return value.ToString();
        }

        public override void Dispose()
        {
            // IsDisposed is checked once before taking the lock and again inside it. Two threads
            // calling Dispose at once then free the children only once.
            if (IsDisposed) return;

            lock (base.SYNC)
            {
                if (IsDisposed) return;

                // Each child is released and its field set to null. Any later Update would then
                // find null instead of a disposed control.
                if (lineChart != null)
                {
                    lineChart.Dispose();
                    lineChart = null;
                }
                if (lineChart1 != null)
                {
                    lineChart1.Dispose();
                    lineChart1 = null;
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

                // Base disposal runs last, after the children this class owns.
                base.Dispose();
            }
        }
    }
}
