/*
 * Runs the diagnostics feature. Starting it launches live system-information sampling, except on
 * Xamarin. If both the machine-wide diagnostics switch and the diagnostics config allow it,
 * starting also schedules a repeating background job. Each run of that job writes four CSV
 * snapshots under DataDir/Diagnostics: threads, item managers, delivery destinations and thread
 * job performance. Stopping cancels the job and stops the sampling. Initialization also points the
 * TCP client manager factory at the shared OzP_TCPClient_Manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
	/// <summary>
	/// Basic features for system maintenance.
	/// </summary>
	[OzA_NiceTypeName("Diagnostics")]
	public class OzFeatureDiagnostics : OzFeature
	{
		#region Fields
		/// <summary>
		/// Guards only the creation of the singleton.
		/// </summary>
		private static readonly object _sync = new object();

		/// <summary>
		/// The handle returned by the scheduler, kept so DoStop can unschedule the job. It stays
		/// unassigned when scheduling is skipped.
		/// </summary>
		private OzHeartBeatEntry _hbeLogResourceUsage;
		#endregion

		#region Singleton
		private static OzFeatureDiagnostics _instance;

		public static OzFeatureDiagnostics Instance
		{
			get
			{
				// Double-checked locking: the fast path skips the lock once the instance exists,
				// and the second check inside the lock stops two threads from both creating one.
				if (_instance != null) return _instance;
				lock (_sync)
				{
					if (_instance != null) return _instance;
					return _instance = new OzFeatureDiagnostics();
				}
			}
		}

		private OzFeatureDiagnostics()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Installs a factory delegate, so TCP client managers created through
		/// OzTCPClient_ManagerFactory are the shared singleton.
		/// </summary>
		protected override void DoInitialize() =>
			OzTCPClient_ManagerFactory.CreateManagerProcedure = CreateTCPClientManager;

		public static OzP_TCPClient_Manager CreateTCPClientManager() =>
			OzP_TCPClient_Manager.Instance;
		#endregion

		#region Logging
		/// <summary>
		/// Each of the four exports has its own try/catch, so a failing source is silently skipped
		/// and the rest are still written.
		/// </summary>
		private void logResourceUsage()
		{
			logResourceUsage_Threads();
			logResourceUsage_ItemManagers();
			logResourceUsage_Engine_Destinations();
			logResourceUsage_Engine_ThreadJobs();
		}

		private void logResourceUsage_Threads()
		{
			try
			{
				var data = OzThreadModuleManager.Instance.Select().Query().Select(OzExport_ThreadModule.From);
				export(data, "Threads");
			}
			catch (Exception) { }
		}

		private void logResourceUsage_ItemManagers()
		{
			try
			{
				// Only managers that implement IOzItemManagerDisplay are exported.
				var data = OzItemManagerManager.Instance.Select().Query().Where(m => m is IOzItemManagerDisplay).Select(d => OzExport_ItemManager.From(d));
				export(data, "ItemManagers");
			}
			catch (Exception) { }
		}

		private void logResourceUsage_Engine_Destinations()
		{
			try
			{
				var data = OzMessageDeliveryEngine.Instance.Destinations.Select(OzExport_Destination.From);
				export(data, "Destinations");
			}
			catch (Exception) { }
		}

		private void logResourceUsage_Engine_ThreadJobs()
		{
			try
			{
				var data = OzThreadPerformanceManager.Instance.Select().Query().Select(OzExport_ThreadPerformanceEntry.From);
				export(data, "ThreadJobs");
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Writes the items as CSV to
		/// DataDir/Diagnostics/&lt;exportDirName&gt;/&lt;exportDirName&gt;_&lt;timestamp&gt;.csv,
		/// for example Diagnostics/Threads/Threads_&lt;timestamp&gt;.csv. Every run makes a new
		/// file, because the name comes from OzDateTime.NowStringAsFileName. If the directory
		/// cannot be created, the method returns without writing.
		/// </summary>
		private void export<T>(IEnumerable<T> items, string exportDirName)
			where T : OzManagedItem, new()
		{
			OzItemManager_ExportImprt<T> exp = new OzItemManager_ExportImprt<T>();
			exp.EnableExport(new List<OzExportImportTypes> { OzExportImportTypes.CSV });
			OzExportImport<T> module = exp.Export(OzExportImportTypes.CSV);

			string diagDir = Path.Combine(ZenbeNex.DataDir, "Diagnostics", exportDirName);
			string csv = Path.Combine(diagDir, $"{exportDirName}_{OzDateTime.NowStringAsFileName}.csv");

			if (!ZenbeNex.CreateDirIfNe(diagDir)) return;

			module.Export(items, csv);
		}
		#endregion

		#region Scheduling
		private void scheduleLogResourceUsage()
		{
			// The machine-wide EnableDiagnostics switch is checked first. If it is off, the config
			// is never read.
			if (!OzFeatureMyComputer.EnableDiagnostics) return;

			var config = OzConfigManager.Instance.Select<OzConf_Diagnostics>(OzConf_Diagnostics.ConfigurationName, out _);

			if (!config.ResourceUsageLoggingEnabled) return;

			// Raises short periods to one minute, so a stored 30 seconds runs every minute. The
			// new value is written back into the config object that was returned.
			if (config.ResourceUsageLoggingPeriod < TimeSpan.FromMinutes(1))
				config.ResourceUsageLoggingPeriod = TimeSpan.FromMinutes(1);

			// The job runs on the CPU background thread and is registered under the name
			// "OzFeatureDiagnostics/scheduleLogResourceUsage".
			_hbeLogResourceUsage = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(nameof(OzFeatureDiagnostics) + "/" + nameof(scheduleLogResourceUsage), logResourceUsage, config.ResourceUsageLoggingPeriod, true);
		}

		private void unscheduleLogResourceUsage() =>
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeLogResourceUsage);
		#endregion

		#region Start & Stop
		protected override void DoStart()
		{
			// Sampling starts before the logging job is scheduled. Scheduling reads the config
			// only once, which is why a new period needs a restart.
			addSystemInfo();

			scheduleLogResourceUsage();
		}

		private void addSystemInfo()
		{
			// The live charts are not started on Xamarin.
			if (CyneTraWindows.IsRunningOnXamarin())
				return;

			OzSystemInformationManager.Init();
		}

		protected override void DoStop()
		{
			// The logging job is cancelled first, then the live samplers are detached, and
			// base.DoStop runs last.
			unscheduleLogResourceUsage();

			stopSystemInformation();

			base.DoStop();
		}

		private void stopSystemInformation()
		{
			OzSystemInformationManager.Stop();
		}
		#endregion

		#region IOzFeature
		/// <summary>
		/// Declares OzFeatureNet as the only feature this one depends on.
		/// </summary>
		protected override OzFeature[] DoGetDependencies() =>
			new[]
			{
				OzFeatureNet.Instance,
			};
		#endregion
	}
}
