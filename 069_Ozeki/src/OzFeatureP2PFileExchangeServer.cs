/*
 * Runs the P2P file exchange service. Initialization adds the upload filter to the web server.
 * Starting schedules Clean every five minutes on a background thread, and stopping removes that
 * schedule. Clean deletes files under the upload directory whose last write is older than the
 * configured retention span. The configuration is read once and cached for later calls.
 */
using System;
using System.Linq;
using System.IO;

namespace Ozeki
{
	[OzA_NiceTypeName("P2P file exchange server")]
	public class OzFeatureP2PFileExchangeServer : OzFeature
	{
		private OzConf_FeatureP2PFileExchange _fileExchangeConfig;

		protected override void DoInitialize()
		{
			OzLogger.Log(Instance.LogSource, LogLevel.Info, "------------------- Boot ----------------");
			OzWebserverGui.Instance.InsertFilter(OzHttpRequestFilterP2PFileUpload.Instance);
			base.DoInitialize();
		}

		/// <summary>
		/// With a one-week span and a current time of day 10 at noon, the cutoff is day 3 at noon
		/// and older files are deleted. Errors on one file are ignored so the remaining files are
		/// still checked.
		/// </summary>
		private void Clean()
		{
			if (Directory.Exists(FileExchangeConfig.UploadDirectory))
			{

				var files = ZenbeNex.ListFilesRecursive(FileExchangeConfig.UploadDirectory);
				DateTime time;
				{
					var now = OzDateTime.Now;
					time = now.AddMilliseconds(-FileExchangeConfig.TimeSpan.TotalMilliseconds);
				}
				foreach (var path in files)
				{
					try
					{
						var fi = new FileInfo(path);
						if (fi.LastWriteTime < time)
						{
							fi.Delete();
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Loaded on first use under the "P2P_file_exchange" key and cached; a null result is
		/// looked up again on the next access.
		/// </summary>
		public OzConf_FeatureP2PFileExchange FileExchangeConfig
		{
			get
			{
				if (_fileExchangeConfig != null)
					return _fileExchangeConfig;

				_fileExchangeConfig = OzConfigManager.Instance.Select<OzConf_FeatureP2PFileExchange>("P2P_file_exchange", out _);

				return _fileExchangeConfig;
			}
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { OzFeatureMyComputer.Instance, OzFeatureWebserver.Instance };
		}
		protected override void DoStart()
		{
			Schedule();
			base.DoStart();
		}

		private OzHeartBeatEntry entry;
		/// <summary>
		/// Keeps the returned entry so UnSchedule can remove this same job.
		/// </summary>
		void Schedule()
		{
			entry = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule
			(
				"OzFeatureP2PFileExchange/Schedule",
				Clean,
				TimeSpan.FromMinutes(5),
				false
			);
		}
		void UnSchedule()
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(entry);
		}

		protected override void DoStop()
		{
			UnSchedule();
			base.DoStop();
		}

		#region ***SINGLETON***

		private static readonly object _sync = new object();

		private static OzFeatureP2PFileExchangeServer _instance = null;
		public static OzFeatureP2PFileExchangeServer Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new OzFeatureP2PFileExchangeServer();
					}
				}
				return _instance;
			}
		}

		private OzFeatureP2PFileExchangeServer()
		{
			setupLogging();
		}

		/// <summary>
		/// Creates a log source named after the feature's nice type name, writes it to its own file
		/// under P2P and keeps it out of the syslog.
		/// </summary>
		private void setupLogging()
		{
			M.LogSource = OzLogSource.Create(this.EntityDescription.NiceTypeName);
			OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P", "P2P file exchange"));
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
		}
		#endregion
	}
}
