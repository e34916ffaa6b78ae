/*
 * Samples CPU data on each tick of the shared timer. It keeps rolling chart series for the whole
 * machine and for this process, along with display strings. Init records the fixed facts first
 * (core and logical counts, address width, process ID and name) and then subscribes, so it must
 * run after OzSystemInformationManager has created Timer. Each tick reads
 * OzCPUInformationProvider, appends to both capped series, and updates a running average of this
 * process's usage.
 */
using Ozeki.Charts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Timers;

namespace Ozeki
{
	public static class OzSystemInformationManager_Cpu
	{
		private static Process Process;

		/// <summary>
		/// Stored as a float so the division in SetCPUDatas is done in floating point.
		/// </summary>
		private static float ProcessorCount;

		/// <summary>
		/// counter and sum hold every sample since the class was loaded. Neither Init nor Stop
		/// resets them, so AvgPercent covers all of those ticks.
		/// </summary>
		private static double counter;

		private static double sum;

		/// <summary>
		/// Makes a tick return at once while an earlier tick is still running.
		/// </summary>
		private static bool flag;

		public static List<OzChartDataSet> TotalChartDataSet { get; private set; }
		public static List<OzChartDataSet> AppChartDataSet { get; private set; }

		public static string CPU_Data { get; private set; }
		public static string UpTimeData { get; private set; }
		public static string ProcessesData { get; private set; }
		public static string ThreadData { get; private set; }
		public static string HandleData { get; private set; }

		public static string ProcessID { get; private set; }
		public static string ProcessName { get; private set; }

		public static string App_HandleData { get; private set; }
		public static string App_ThreadsData { get; private set; }

		public static string NumberOfCoreData { get; private set; }
		public static string NumberOfLogicalData { get; private set; }
		public static string AddressWidth { get; private set; }

		public static string ProcessPercent { get; private set; }
		public static string AvgPercent { get; private set; }

		private static void InitCpuTolalData()
		{
			TotalChartDataSet = new List<OzChartDataSet>();

			ProcessorCount = Environment.ProcessorCount;
			NumberOfCoreData = OzCPUInformationProvider.Instance.NumberOfCores.ToString();
			NumberOfLogicalData = OzCPUInformationProvider.Instance.NumberOfLogicalProcessors.ToString();
			AddressWidth = OzCPUInformationProvider.Instance.AddressWidth.ToString() + " bit";
		}

		private static void InitCpuAppData()
		{
			AppChartDataSet = new List<OzChartDataSet>();
			Process = Process.GetCurrentProcess();

			ProcessID = Process.Id.ToString();
			ProcessName = Process.ProcessName;
		}

		public static void Init()
		{
			InitCpuTolalData();
			InitCpuAppData();

			OzSystemInformationManager.Timer.Elapsed += CallOnUpdate;
		}

		public static void Stop()
		{
			if (OzSystemInformationManager.Timer != null)
				OzSystemInformationManager.Timer.Elapsed -= CallOnUpdate;
		}

		private static void CallOnUpdate(object sender, ElapsedEventArgs e)
		{
			if (flag) return;
			flag = true;
			try
			{
				SetCPUDatas();
			}
			finally
			{
				// Cleared in finally, so an exception from SetCPUDatas cannot leave sampling
				// blocked for good.
				flag = false;
			}
		}

		/// <summary>
		/// Pads to at least two digits: 7 becomes "07", while 123 stays "123".
		/// </summary>
		private static string FixTimeValue(int value)
		{
			if (value < 10) return "0" + value;
			return value.ToString();
		}

		/// <summary>
		/// Formats system uptime in seconds as dd:hh:mm:ss. For example, 93784 s becomes
		/// "01:02:03:04"; days can run past two digits.
		/// </summary>
		private static string UpTime
		{
			get
			{
				var span = TimeSpan.FromSeconds(OzCPUInformationProvider.Instance.GetSystemUpTime());

				var logTime = new StringBuilder();

				logTime.Append(FixTimeValue(span.Days));
				logTime.Append(":");
				logTime.Append(FixTimeValue(span.Hours));
				logTime.Append(":");
				logTime.Append(FixTimeValue(span.Minutes));
				logTime.Append(":");
				logTime.Append(FixTimeValue(span.Seconds));

				return logTime.ToString();
			}
		}

		private static void SetCPUDatas()
		{
			string Updatetem = UpTime;

			// Machine-wide utilization is rounded to four decimal places before it is charted and
			// shown with a "%" suffix.
			double PercentageOfCpu = Math.Round(OzCPUInformationProvider.Instance.Utilization, 4);
			OzChartDataSet CpuDataSet = new OzChartDataSet(string.Empty, PercentageOfCpu);

			AddToDataSet(TotalChartDataSet, CpuDataSet);

			CPU_Data = PercentageOfCpu.ToString() + "%";
			UpTimeData = Updatetem;
			ProcessesData = OzCPUInformationProvider.Instance.NumberOfProcesses.ToString();
			ThreadData = OzCPUInformationProvider.Instance.TotalThreadCount.ToString();
			HandleData = OzCPUInformationProvider.Instance.TotalHandleCount.ToString();

			// The process's utilization is divided by the processor count. For example, 200 on 8
			// processors gives 25.
			double PercentageOfCpuApp = Math.Round(OzCPUInformationProvider.Instance.GetUtilizationByOwnProc(ProcessID, ProcessName) / ProcessorCount, 4);
			OzChartDataSet AppCpuDataSet = new OzChartDataSet(string.Empty, PercentageOfCpuApp);

			AddToDataSet(AppChartDataSet, AppCpuDataSet);

			counter++;
			sum += PercentageOfCpuApp;

			ProcessPercent = PercentageOfCpuApp.ToString() + " %";
			// The mean of all samples so far, rounded to four decimals. Samples of 10, 20 and 30
			// give 60 / 3 = "20 %".
			AvgPercent = Math.Round(sum / counter, 4).ToString() + " %";

			// Process caches its properties, so Refresh is needed to get current handle and thread
			// counts.
			Process.Refresh();
			App_HandleData = Process.HandleCount.ToString();
			App_ThreadsData = Process.Threads.Count.ToString();
		}
		/// <summary>
		/// Drops the oldest entry only when Count is already above ChartMaxCount. With a cap of 60,
		/// the list grows to 61 and then stays at 61.
		/// </summary>
		private static void AddToDataSet(List<OzChartDataSet> dataset, OzChartDataSet data)
		{
			if (data == null) return;

			if (dataset.Count > OzSystemInformationManager.ChartMaxCount)
				dataset.RemoveAt(0);
			dataset.Add(data);
		}
	}
}
