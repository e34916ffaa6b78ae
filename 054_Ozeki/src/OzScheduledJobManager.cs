/*
 * Keeps all scheduled jobs in a persistent singleton item manager with its own log file, and
 * periodically removes finished jobs. CreateInstance builds the instance and sets it up under a
 * lock on first use. setup registers it as the default manager for OzScheduledJob, makes it
 * persistent with one folder per job, and schedules the cleanup check.
 */
using System;
using System.IO;

namespace Ozeki
{
	public class OzScheduledJobManager : OzItemManager<OzScheduledJob>
	{
		private const string NAME = "ScheduledJobs";

		#region cleanup

		public OzScheduledJobCleanup ScheduledJobCleanup;
		private bool _cleanupInProgress = false;

		/// <summary>
		/// Loads the cleanup settings, which doCleanupNow also uses as its lock object, and
		/// schedules the check with a 15 second interval.
		/// </summary>
		private void setupCleanup()
		{
			ScheduledJobCleanup = OzConfigManager.Instance.Select<OzScheduledJobCleanup>("Scheduled job cleanup");

			TimeSpan interval = TimeSpan.FromSeconds(15);
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzScheduledJobManager/setupCleanup",
				new System.Action(doCleanupNow), interval, false);
		}

		/// <summary>
		/// The flag plus the lock make a run that overlaps another one return at once instead of
		/// waiting.
		/// </summary>
		private void doCleanupNow()
		{
			if (_cleanupInProgress)
				return;

			lock (ScheduledJobCleanup)
			{
				if (_cleanupInProgress)
					return;

				_cleanupInProgress = true;

				doCleanup();

				_cleanupInProgress = false;
			}
		}

		private void doCleanup()
		{
			foreach (OzScheduledJob item in Select().Query())
			{
				cleanupJob(item);
			}
		}

		/// <summary>
		/// Age is measured from StateUpdated. A Reported job is removed after
		/// StandardCleanupMinutes; for example, updated at 10:00 with 60 minutes, it goes on the
		/// first pass after 11:00. ReportFailed, DownloadFailed and Done jobs use
		/// FailedCleanupMinutes. Jobs in any other state are kept.
		/// </summary>
		private void cleanupJob(OzScheduledJob job)
		{
			if (job.State == OzScheduledJobState.Reported)
			{
				if (job.StateUpdated.AddMinutes(ScheduledJobCleanup.StandardCleanupMinutes) < OzDateTime.Now)
				{
					OzLogger.Log(M.LogSource, LogLevel.Info, "[Cleanup] Removing successfully completed job. " + job.ToString());
					Remove(job);
					return;
				}
			}

			if (job.State == OzScheduledJobState.ReportFailed ||
				job.State == OzScheduledJobState.DownloadFailed ||
				job.State == OzScheduledJobState.Done)
			{
				if (job.StateUpdated.AddMinutes(ScheduledJobCleanup.FailedCleanupMinutes) < OzDateTime.Now)
				{
					OzLogger.Log(M.LogSource, LogLevel.Info, "[Cleanup] Removing failed job. " + job.ToString());
					Remove(job);
				}
			}
		}

		/// <summary>
		/// The job folder is deleted before the base deletion handling runs.
		/// </summary>
		protected override void CallOnItemDeleted(OzScheduledJob item, bool raiseEvent = true)
		{
			item.Cleanup();
			base.CallOnItemDeleted(item, raiseEvent);
		}

		#endregion

		#region singleton

		private static readonly object _sync = new object();
		private static OzScheduledJobManager _instance;

		public static OzScheduledJobManager Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				return CreateInstance();
			}
		}

		/// <summary>
		/// The null check is repeated inside the lock, so only one thread constructs and sets up
		/// the instance.
		/// </summary>
		public static OzScheduledJobManager CreateInstance()
		{
			// thread safe
			lock (_sync)
			{
				if (_instance != null)
					return _instance;

				// create new object
				_instance = new OzScheduledJobManager();

				_instance.setup();
			}

			return _instance;
		}

		protected OzScheduledJobManager()
			: base()
		{
		}

		#endregion

		#region setup

		private void setup()
		{
			Name = NAME;

			// object settings
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzScheduledJob), this, true);

			// setup logging
			setupLogging();

			// create persistence
			OzPersistenceFileConfig file_config = CreatePersistanceFileConfig("AppData", "SMSGateway", "ScheduledJobs", "Group_");
			// Stores each job record in its own folder rather than sharing one.
			file_config.NewDirectoryForEachRecord = true; // one folder for each job
			this.MakePersistent(file_config);

		
			// configuration file
			setupCleanup();
		}

		/// <summary>
		/// The manager's log goes to Logs/execution.txt and is kept out of the syslog. Jobs take
		/// this source to write their ShortID-prefixed lines.
		/// </summary>
		private void setupLogging()
		{
			string logdir = Path.Combine(ZenbeNex.DataDir,
				"AppData", "SMSGateway", "ScheduledJobs", "Logs");
			M.LogSource = OzLogSource.Create("Scheduled jobs");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			OzLogConsumerFile job_lc = OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine(logdir, "execution.txt"));
		}
		#endregion
	}
}
