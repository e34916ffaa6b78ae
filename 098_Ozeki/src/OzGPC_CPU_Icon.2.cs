/*
 * Small CPU entry for a performance list: a mini line chart of total CPU use and a CPU figure. Its
 * Content is a full OzGPC_CPU_Performance view. Update refreshes the chart, passes the update to
 * the content and rewrites the figure.
 */
using Ozeki.Admin;
using Ozeki.Admin.Status;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.Plot;


namespace Ozeki
{
	public class OzGPC_CPU_Icon : OzGPC_PerformanceEntry_LineChart
	{
		OzGPC_SystemData data;

		//---------------------------------------------------------------
		public OzGPC_CPU_Icon()
		//---------------------------------------------------------------
		{

			this.AddClass("SystemIcon");
			data = new OzGPC_SystemData("CPU");
			data.SystemInfo.Class = "SystemInfoLittleChart";

			// The mini chart reads the total-system CPU data set, not the application's own.
			this.LineChart.Data.SetData(OzSystemInformationManager_Cpu.TotalChartDataSet);

			this.LineChart.CSS.Background.Image = "url('GridBehindGraph_icon.svg')";
			this.LineChart.CSSUpdate();
			this.HorizontalList.Add<OzGPC_SystemData>(data);
			// Content is always an OzGPC_CPU_Performance, which Update depends on when it casts
			// Content to OzGPC_Performance.
			this.Content = new OzGPC_CPU_Performance();

		}

		/// <summary>
		/// The chart is redrawn only when refresh is true. The content view is updated only while
		/// UpdateEnable is set; the figure beside the chart is rewritten on every call.
		/// </summary>
		public override void Update(bool refresh)
		{
			if (refresh)
			{
				this.ChartUpdate();
			}

			((OzGPC_Performance)this.Content).Update(this.UpdateEnable, refresh);

			data.SetInfo(OzSystemInformationManager_Cpu.CPU_Data, refresh);
		}

		public override void Dispose()
		{
			// Same double-checked disposal as the other panels: the figure is released, then the
			// base class.
			if (IsDisposed) return;

			lock (base.SYNC)
			{
				if (IsDisposed) return;


				if (data != null)
				{
					data.Dispose();
					data = null;
				}

				base.Dispose();
			}
		}
	}
}
