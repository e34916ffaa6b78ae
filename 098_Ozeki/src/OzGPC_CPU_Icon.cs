/*
 * Small CPU tile with a mini chart bound to the total CPU dataset and a CPU value label. Its
 * Content is an OzGPC_CPU_Performance panel that Update keeps current.
 */
namespace Ozeki
{
	public class OzGPC_CPU_Icon : OzGPC_PerformanceEntry_LineChart
	{
		private OzGPC_SystemData data;

		static OzGPC_CPU_Icon()
		{
		}

		public OzGPC_CPU_Icon() : base()
		{
			AddClass("SystemIcon");
			data = new OzGPC_SystemData("CPU");
			data.SystemInfo.Class = "SystemInfoLittleChart";

			LineChart.Data.SetData(OzSystemInformationManager_Cpu.TotalChartDataSet);
			LineChart.CSS.Background.Image = "url('GridBehindGraph_icon.svg')";
			LineChart.CSSUpdate();

			HorizontalList.Add(data);
			Content = new OzGPC_CPU_Performance();
		}

		/// <summary>
		/// The chart updates only when refresh is true. The cast expects Content to still be the
		/// OzGPC_CPU_Performance set in the constructor, and UpdateEnable is passed as that panel's
		/// update flag.
		/// </summary>
		public override void Update(bool refresh)
		{
			if(refresh)
				ChartUpdate();
			((OzGPC_CPU_Performance)Content).Update(UpdateEnable, refresh);
			data.SetInfo(OzSystemInformationManager_Cpu.CPU_Data, refresh);
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;
			lock (SYNC)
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
	}
}
