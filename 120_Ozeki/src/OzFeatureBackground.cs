using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace Ozeki
{
    // Feature class to handle background jobs in threads with priorities and different job classes
    [OzA_NiceTypeName("Background job manager")]
    public class OzFeatureBackground : OzFeature
    {
        public OzThreadModule BackgroundThreadCPUSync;  // long (oportunistic) CPU bound jobs
        public OzThreadModule BackgroundThreadCPUAsync; // short (critical) CPU bound jobs
        public OzThreadModule BackgroundThreadNetwork;  // Network job queue
        public OzThreadModule BackgroundThreadDisk;     // Jobs accessing disk files -> Low priority
        public OzThreadModule BackgroundThreadLog;      // Logs -> Low priority
        public OzThreadModule BackgroundThreadLogDisk;  // Logs to file -> Low priority

        // subsystem settings handling
        public static bool enableBackgroundExecution = true;
        private static readonly object _sync = new object();
        public static bool Created = false;
        private bool loggingEnabled = false;
        private bool logfilesEnabled = false;
        private bool logExecutionTimes = false; // log the execution times of the thread jobs
        private bool logCacheTimes = false; // if did not let cache the history of thread executions

        // timer to abort the remaining threads after stop
        private System.Timers.Timer t = null;

        /// <summary>
        /// Factroy create of the threads
        /// </summary>
        void createThreads()
        {
            string backgroundPath = "Background";
            string p = Path.Combine(backgroundPath, "Disk");
            BackgroundThreadDisk = new OzThreadModule(p);
            setupCacheHistory(BackgroundThreadDisk);

            p = Path.Combine(backgroundPath, "CPU sync");
            BackgroundThreadCPUSync = new OzThreadModule(p);
            setupCacheHistory(BackgroundThreadCPUSync);

            p = Path.Combine(backgroundPath, "CPU async");
            BackgroundThreadCPUAsync = new OzThreadModule(p);
            setupCacheHistory(BackgroundThreadCPUAsync);

            p = Path.Combine(backgroundPath, "Network");
            BackgroundThreadNetwork = new OzThreadModule(p);
            setupCacheHistory(BackgroundThreadNetwork);

            // not cache the log thread events
            p = Path.Combine(backgroundPath, "Log"); // relative
            BackgroundThreadLog = new OzThreadModule(p);

            p = Path.Combine(backgroundPath, "LogDisk"); // relative
            BackgroundThreadLogDisk = new OzThreadModule(p);

            // Set only after all six workers exist.
            Created = true;
        }

        protected override void DoInitialize()
        {
            InitLogFile();
        }

        protected override string CreateLogFileName()
        {
            return Path.Combine("Background", "Feature.txt");
        }

        protected OzFeatureBackground() : base()
        {
        }

        /// <summary>
        /// Runs a job in a thread
        /// </summary>
        /// <param name="source">The name of the job</param>
        /// <param name="jobClass">The job type defines the appropriate thread to run, based on accessed ressource</param>
        /// <param name="action">The executable delegate</param>
        public void Run(string source, OzJobClass jobClass, System.Action action)
        {
            switch (jobClass)
            {
                case OzJobClass.CPU_Async:
                    if (BackgroundThreadCPUAsync == null) return;
                    BackgroundThreadCPUAsync.RunJobAsync("OzFeatureBackground/Run/CPU_Async/" + source, action);
                    break;

                case OzJobClass.CPU_Sync:
                case OzJobClass.Computation:
                    if (BackgroundThreadCPUSync == null) return;
                    BackgroundThreadCPUSync.RunJobSync("OzFeatureBackground/Run/CPU_Sync/" + source, action);
                    break;

                case OzJobClass.LongTask:
                case OzJobClass.Disk:
                    if (BackgroundThreadDisk == null) return;
                    BackgroundThreadDisk.RunJobSync("OzFeatureBackground/Run/Disk/" + source, action);
                    break;

                case OzJobClass.Log:
                    if (BackgroundThreadNetwork == null) return;
                    BackgroundThreadLog.RunJobSync("OzFeatureBackground/Run/Log/" + source, action);
                    break;

                case OzJobClass.LogDisk:
                    if (BackgroundThreadNetwork == null) return;
                    BackgroundThreadLogDisk.RunJobSync("OzFeatureBackground/Run/Log/" + source, action);
                    break;

                case OzJobClass.Net_Async:
                    if (BackgroundThreadNetwork == null) return;
                    BackgroundThreadNetwork.RunJobAsync("OzFeatureBackground/Run/Net_Async/" + source, action);
                    break;

                case OzJobClass.Net_Sync:
                    if (BackgroundThreadNetwork == null) return;
                    BackgroundThreadNetwork.RunJobSync("OzFeatureBackground/Run/Net_Sync/" + source, action);
                    break;
            }
        }

        /// <summary>
        /// Singleton design pattern implementation
        /// </summary>
        private static volatile OzFeatureBackground _instance;

        /// <summary>
        /// Singleton design pattern implementation
        /// </summary>
        public static OzFeatureBackground Instance
        {
            // Double-checked lock: the outer check avoids locking after creation, the inner one
            // keeps two racing callers from creating two instances.
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            OzFeatureBackground inst = new OzFeatureBackground();
                            // init runs inside the lock and _instance is published only after it
                            // returns, so no caller can observe the instance before its threads exist.
                            inst.init();
                            _instance = inst;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// internal initializer
        /// </summary>
        private void init()
        {
            // Factory init
            OzThreadFactory.CreateThreadProcedure = OzThreadModule.Create;

            // Required to init the heartbeat
            OzHeartBeat.CreateInstance(); // singleton create

            // initializes thread engines
            createThreads();
        }


        /// <summary>
        /// Disposes every worker and nulls the field, so later Run calls return without running the
        /// job.
        /// </summary>
        protected override void SafeDispose()
        {
            if (BackgroundThreadCPUSync != null)
            {
                BackgroundThreadCPUSync.Dispose();
                BackgroundThreadCPUSync = null;
            }

            if (BackgroundThreadCPUAsync != null)
            {
                BackgroundThreadCPUAsync.Dispose();
                BackgroundThreadCPUAsync = null;
            }

            if (BackgroundThreadDisk != null)
            {
                BackgroundThreadDisk.Dispose();
                BackgroundThreadDisk = null;
            }

            if (BackgroundThreadNetwork != null)
            {
                BackgroundThreadNetwork.Dispose();
                BackgroundThreadNetwork = null;
            }

            if (BackgroundThreadLog != null)
            {
                BackgroundThreadLog.Dispose();
                BackgroundThreadLog = null;
            }

            if (BackgroundThreadLogDisk != null)
            {
                BackgroundThreadLogDisk.Dispose();
                BackgroundThreadLogDisk = null;
            }
        }

        /// <summary>
        /// Worker threads get event logging only when logging is enabled; otherwise their history
        /// cache is switched off.
        /// </summary>
        private void setupCacheHistory(OzThreadModule thread)
        {
            if (loggingEnabled)
            {
                logThreadEvents(thread);
            }
            else
            {
                thread.CacheHistory = false;
            }
        }

        /// <summary>
        /// Registers the worker as a log source for the system events page and a memory cache, and
        /// keeps its events out of syslog; a log file is added only when log files are enabled.
        /// </summary>
        private void logThreadEvents(OzThreadModule thread)
        {
            thread.CacheHistory = logCacheTimes;
            thread.LogExecutionTimes = logExecutionTimes;

            Page_SystemEvents.RegisterLogSource(thread.Name, thread.LogSource);
            OzLogConsumerMemCache.Create(thread.LogSource);

            OzSystemLogger.ExcludeFromSyslog(thread.LogSource);

            if (logfilesEnabled)
            {
                OzLogConsumerFile.CreateLogFile(thread.LogSource, Path.Combine(thread.Name));
            }
        }

        protected override void DoStart()
        {
            // Workers are started one by one on each start; they are created only once, in init,
            // so a start after a stop reuses the same modules.
            BackgroundThreadDisk.Start(ThreadPriority.Normal);
            BackgroundThreadCPUSync.Start(ThreadPriority.Normal);
            BackgroundThreadCPUAsync.Start(ThreadPriority.Normal);
            BackgroundThreadNetwork.Start(ThreadPriority.Normal);
            BackgroundThreadLog.Start(ThreadPriority.Normal);
            BackgroundThreadLogDisk.Start(ThreadPriority.Normal);

            // start cleanup management after thread re-starts
            OzCleanupManager.Instance.Start();
        }

        /// <summary>
        /// Order matters: the cleanup manager is stopped first so it cannot post new jobs to
        /// workers that are being shut down.
        /// </summary>
        protected override void DoStop()
        {
            OzCleanupManager.Instance.Stop();
            // Each worker gets up to 3 units of wait in turn, so a full stop of six workers plus
            // the heartbeat can block for seven times that before the aborter is armed.
            BackgroundThreadDisk.StopAndWait(3);
            BackgroundThreadCPUSync.StopAndWait(3);
            BackgroundThreadCPUAsync.StopAndWait(3);
            BackgroundThreadNetwork.StopAndWait(3);
            BackgroundThreadLog.StopAndWait(3);
            BackgroundThreadLogDisk.StopAndWait(3);

            // stop and join heartbeat with thread
            OzHeartBeat.Instance.StopAndWait(3);

            // Stops all threads - even if owned by others
            RunThreadAborter();
        }

        /// <summary>
        /// Arms a one-shot timer; the threads are killed 10 seconds after this call, on a timer
        /// thread, not on the caller.
        /// </summary>
        public void RunThreadAborter()
        {
            // 10 sec pause - then stop the all threads irreversably - kill threads from outside
            t = new System.Timers.Timer(10000);
            t.Elapsed += T_Elapsed;
            t.Enabled = true;
        }

        private void T_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabled first so the handler runs only once even though the timer would otherwise
            // repeat.
            t.Enabled = false;
            // Every thread module known to the manager is killed here, including those not created
            // by this feature.
            foreach (OzThreadModule thr in OzThreadModuleManager.Instance.Select().Query())
            {
                killThread(thr);
            }
        }

        /// <summary>
        /// Interrupt wakes a thread blocked in a wait or sleep; Abort then ends it. Any exception
        /// from either is ignored so one thread cannot stop the loop over the rest.
        /// </summary>
        private void killThread(OzThreadModule thr)
        {
            try
            {
                // A module whose thread was never started or is already gone is skipped.
                if (thr.thread == null) return;
                thr.thread.Interrupt();
                thr.thread.Abort();
            }
            catch
            {
                // swallow
            }
        }
    }

    /// <summary>
    /// Arguments for the received message handlers of the thread in the background
    /// </summary>
    public class ThreadMessageReceivedArgs : EventArgs
    {
        /// <summary>
        /// The message arguments passed
        /// </summary>
        public OzThreadMessage ThreadMessage { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public ThreadMessageReceivedArgs(OzThreadMessage message)
        {
            this.ThreadMessage = message;
        }
    }

    /// <summary>
    /// Arguments to pass the error that occurs in the OzThreadModule
    /// </summary>
    public class ThreadModuleExceptionArgs : EventArgs
    {
        /// <summary>
        /// Error as string
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error">Error to pass</param>
        public ThreadModuleExceptionArgs(string error)
        {
            this.Error = error;
        }
    }

    // Classes to construct queue manager view
    /// <summary>
    /// GPC representation of a message queue (WebUI)
    /// </summary>
    public class OzGPC_Threads_MessageQueueViewer : OzGPC_List
    {
        /// <summary>
        /// The viewer keeps the module reference and rebuilds its grid from a fresh copy of the
        /// queue on each request.
        /// </summary>
        private OzThreadModule _t;
        private OzItemManager<OzThreadMessage> _threadMessages;
        private bool _postponed;

        /// <summary>
        /// Creates a GPC to analyze a threads message queue (WebUI)
        /// </summary>
        /// <param name="t">The thread itself</param>
        /// <param name="postponed">If the requested queue is postponed</param>
        public OzGPC_Threads_MessageQueueViewer(OzThreadModule t, bool postponed)
            : base()
        {
            this._t = t;
            this._postponed = postponed;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            // A copy is taken so the grid never holds the worker's live queue.
            List<OzThreadMessage> tmGrid = _t.GetMessageListCopy(postponed);
            _threadMessages = new OzItemManager<OzThreadMessage>();
            _threadMessages.Add(tmGrid);

            OzGPC_Grid<OzThreadMessage> grvThreadMessages = _threadMessages.Grid();
            this.Add(grvThreadMessages, "100%", "auto");
        }

        private void updateGrid()
        {
            // refresh the copy on every index request
            List<OzThreadMessage> tmGrid = _t.GetMessageListCopy(_postponed);
            _threadMessages.Clear();
            _threadMessages.Add(tmGrid);
        }

        /// <summary>
        /// handles the index ajax response to update
        /// In normal update mode, in-place changes in the GPC source are not updated on the client side.
        /// This function override location override the default index update task
        /// by fetching the data from the corresponding feature again.
        /// </summary>
        /// <param name="request">http request parameters</param>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            // Refreshed before the base call because in-place changes to the source list would not
            // reach the client.
            updateGrid();
            base.IndexAjax_UpdateIfNeeded(request);
        }

        /// <summary>
        /// Generic index call method at the first request for a page
        /// </summary>
        /// <param name="request">http request parameters</param>
        public override void IndexB(OzHttpRequestParams request)
        {
            // Refreshed before the base call so the first page render shows the current queue.
            updateGrid();
            base.IndexB(request);
        }
    }

    /// <summary>
    /// GPC representation of scheduled job list
    /// </summary>
    public class OzGPC_Threads_ScheduledJobViewer : OzGPC_List
    {
        private OzThreadModule _t;
        private OzItemManager<OzHeartBeatEntry> _scheduledJobs;

        /// <summary>
        /// Creates a GPC to analyze a threads scheduled job queue
        /// </summary>
        /// <param name="t"></param>
        public OzGPC_Threads_ScheduledJobViewer(OzThreadModule t)
            : base()
        {
            this._t = t;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            // Same snapshot approach as the message queue viewer, over the scheduled heartbeat
            // entries.
            List<OzHeartBeatEntry> tmGrid = _t.GetScheduledListCopy();
            _scheduledJobs = new OzItemManager<OzHeartBeatEntry>();
            _scheduledJobs.Add(tmGrid);

            OzGPC_Grid<OzHeartBeatEntry> grvScheduledJobs = _scheduledJobs.Grid();
            this.Add(grvScheduledJobs, "100%", "auto");
        }

        private void updateGrid()
        {
            // refresh the copy on every index request
            List<OzHeartBeatEntry> tmGrid = _t.GetScheduledListCopy();
            _scheduledJobs.Clear();
            _scheduledJobs.Add(tmGrid);
        }

        /// <summary>
        /// handles the index ajax response to update
        /// In normal update mode, in-place changes in the GPC source are not updated on the client side.
        /// This function override location override the default index update task
        /// by fetching the data from the corresponding feature again.
        /// </summary>
        /// <param name="request">http request parameters</param>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            // Refreshed before the base call so the ajax update sends current entries.
            updateGrid();
            base.IndexAjax_UpdateIfNeeded(request);
        }

        /// <summary>
        /// Generic index call method at the first request for a page
        /// </summary>
        /// <param name="request">http request parameters</param>
        public override void IndexB(OzHttpRequestParams request)
        {
            updateGrid();
            base.IndexB(request);
        }
    }
}
