/*
 * Implements a scheduler app that sends messages at set times. StartApp registers a background job
 * that runs every minute and calls RepeatedExecute and then OnTimeExecute. The repeated pass gives
 * each OzRepeatedTask the window from _lastCheck to the current rounded minute. The one-time pass
 * lets each OzOneTimeTask fire and remove itself once its time has passed, and both paths end in
 * the shared Out method, which sends a message from the app's own ID. Incoming messages can add a
 * one-time task with a quoted schedule command or delete one with unschedule, and a 150-second
 * timer warns when the minute job stalls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Base;
using System.Linq.Expressions;
using Ozeki.GPC;
using Ozeki.Common;
using System.Data;
using System.Runtime.Serialization;
using Ozeki.Extension.Business;
using Ozeki.Ext.Business;

namespace Ozeki
{
    /// <summary>
    /// Singleton store of calendar day types, persisted with the scheduler app and seeded with the
    /// entries built in CreateDefaultEntries.
    /// </summary>
    public class OzCalendarDayTypeManager_TaskScheduler : OzItemManager<Ozeki.OzCalendarDayType>
    {
        private static OzCalendarDayTypeManager_TaskScheduler _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once the manager exists,
        /// and the second test inside the lock stops two threads that both saw null from building
        /// two managers.
        /// </summary>
        public static OzCalendarDayTypeManager_TaskScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzCalendarDayTypeManager_TaskScheduler();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Registers itself as the default manager for OzCalendarDayType, adds a unique-name
        /// constraint and persists with the scheduler app. Reading OzAppScheduler.Instance here
        /// creates that app if it does not exist yet.
        /// </summary>
        private OzCalendarDayTypeManager_TaskScheduler()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCalendarDayType), this, true);
            AddConstraint_UniqueName();
            MakePersistent(OzAppScheduler.Instance);
        }

        /// <summary>
        /// Supplies two starting day types, Holiday in red and Workday in orange.
        /// </summary>
        public override List<OzCalendarDayType> CreateDefaultEntries()
        {
            List<OzCalendarDayType> list = new List<OzCalendarDayType>();

            OzCalendarDayType red = new OzCalendarDayType();
            red.Name = "Holiday";
            red.Color = OzColor.Red;
            list.Add(red);

            OzCalendarDayType orange = new OzCalendarDayType();
            orange.Name = "Workday";
            orange.Color = OzColor.Orange;
            list.Add(orange);

            return list;
        }
    }

    [DataContract(Name = "OzAppScheduler", Namespace = "Ozeki"), OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    public class OzAppScheduler : OzApp
    {
        /// <summary>
        /// Scheduler activity log; it stays null until setupLogging runs from StartApp.
        /// </summary>
        public OzLogSource SchedulerLogSource;
        /// <summary>
        /// Pairs the app's own log source with SchedulerLogSource so the stall warning in
        /// LastRun_Elapsed is written to both.
        /// </summary>
        public OzLogSource[] LogSources;

        /// <summary>
        /// Creates the scheduler log source and routes it to a file consumer writing
        /// Connections/Scheduler.txt, keeping these entries out of the syslog. StartApp calls this
        /// before its first log call.
        /// </summary>
        private void setupLogging()
        {
            this.SchedulerLogSource = OzLogSource.Create("Task scheduler");
            LogSources = new OzLogSource[] { OzAppScheduler.Instance.LogSource, SchedulerLogSource };

            OzLogConsumerFileConfig c = new OzLogConsumerFileConfig(System.IO.Path.Combine("Connections", "Scheduler.txt"));
            LogConsumer = new OzLogConsumerFile(c);
            OzSystemLogger.RegisterLogConsumer(SchedulerLogSource, LogConsumer);

            OzSystemLogger.ExcludeFromSyslog(SchedulerLogSource);
        }

        /// <summary>
        /// Registers the app's powers, the first two by type and the rest by name through the power
        /// host.
        /// </summary>
        protected override void CreatePowers()
        {
            this.CreatePower(typeof(OzPowerEventLog));
            this.CreatePower(typeof(OzPowerFolderList));
            this.PowerHost.CreatePower("OzPowerChat");
            this.PowerHost.CreatePower("OzPowerChat_ForwardOutToNetwork");
            this.PowerHost.CreatePower("OzPowerFriendManagement");
        }

        public const string Desktop_icon = "ScheduledEnvelope_top_menu.svg";

        public override string AppName
        {
            get
            {
                return "Scheduler";
            }
        }

        public override string Icon
        {
            get
            {
                return Desktop_icon;
            }
        }

        private static OzAppScheduler _instance = null;

        /// <summary>
        /// Same double-checked pattern as the day type manager, using the static _sync declared
        /// further down; PerformInitLoadedOrCreated2 can replace the object created here.
        /// </summary>
        public static OzAppScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppScheduler();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzAppScheduler()
        {
        }

        /// <summary>
        /// Makes the instance that the framework loads or creates the one that Instance returns
        /// from then on.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }

        /// <summary>
        /// Stores the given time as a string in LastExecutionTime before sending the repeated
        /// task's message; a null task is ignored.
        /// </summary>
        public void Out(OzRepeatedTask task, DateTime time)
        {
            if (task == null)
                return;

            task.LastExecutionTime = time.ToString();
            this.Out(OzAppScheduler.Instance.ID, task.ToConnection, task.ToAddress, task.MessageText, task.Name, task.M.LogSource);
        }

        /// <summary>
        /// Sends a one-time task's message; OzOneTimeTask.Execute calls this just before removing
        /// the task from its store.
        /// </summary>
        public void Out(OzOneTimeTask task)
        {
            if (task == null)
                return;

            this.Out(OzAppScheduler.Instance.ID, task.ToConnection, task.ToAddress, task.MessageText, task.Name, task.M.LogSource);
        }

        /// <summary>
        /// Logs the start, then builds a message whose sender is the scheduler's ID and sends it
        /// through the app's Msg. Connection and address are set only when non-empty, so an empty
        /// value leaves the message's own default in place. Any exception is logged as an error
        /// prefixed with the task name and is not rethrown to the caller.
        /// </summary>
        private void Out(string id, string connection, string address, string message, string taskname, OzLogSource log)
        {
            try
            {
                OzLogger.Log(log, LogLevel.Information, taskname + ": Task started!");
                OzMessage m = new OzMessage();
                m.FromConnection = id;
                if (!String.IsNullOrEmpty(connection))
                {
                    m.ToConnection = connection;
                }
                if (!String.IsNullOrEmpty(address))
                {
                    m.ToAddress = address;
                }
                m.Text = message;
                OzAppScheduler.Instance.Msg.Out(m);
            }
            catch (Exception e)
            {
                OzLogger.Log(log, LogLevel.ERROR, taskname + ": " + e.Message);
            }
        }

        /// <summary>
        /// System messages are ignored, an unschedule command deletes a one-time task, and any
        /// other text goes to ScheduleStringParser.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Ignored;
            }

            string text = task.Message.Text;
            // The pattern is not anchored and ignores case, so "Please UNSCHEDULE x" also matches.
            // Group 1 takes the rest of that line, because . does not match a newline.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(text, @"unschedule (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            if (match.Success)
            {
                string taskname = match.Groups[1].ToString();

                if (String.IsNullOrEmpty(taskname))
                {
                    return OzProcResult.Ignored;
                }

                // Quotes are stripped, so unschedule "Reminder" and unschedule Reminder both
                // target Reminder; trailing spaces are kept and must match the stored name too.
                taskname = taskname.Replace("'", "").Replace("\"", "");

                // The lookup and removal run under the same _sync lock as the check-and-add in
                // ScheduleStringParser. Only an exact, case-sensitive name match is removed, and
                // Processed is returned whether or not one was found.
                lock (_sync)
                {
                    OzOneTimeTask delOneTaskTask = OzOneTimeTaskManager.Instance.Select().Query().Find((x) =>
                    {
                        return x.Name == taskname;
                    });
                    if (delOneTaskTask != null)
                    {
                        OzOneTimeTaskManager.Instance.Remove(delOneTaskTask);
                    }
                    return OzProcResult.Processed;
                }
            }

            return ScheduleStringParser(text);
        }

        /// <summary>
        /// Turns a command such as schedule "Reminder" "Call back" 2030.01.05 09:30 into a one-time
        /// task. The trimmed text must start with lowercase schedule. The quoted parts become the
        /// list, in the order name, message, and optionally connection and address, and at least
        /// two parts are required. A missing or unparsable date, a time already past, or a name
        /// already in use makes the result Ignored.
        /// </summary>
        private OzProcResult ScheduleStringParser(string msgText)
        {
            msgText = msgText.TrimStart();
            if (!msgText.StartsWith("schedule"))
            {
                return OzProcResult.Ignored;
            }

            List<string> lines = new List<string>();
            bool doubleQarnetSign = false, singleQarnetSign = false;
            string doubleQarnetText = string.Empty, singleQarnetText = string.Empty;
            // Each character goes to both splitters, double quote first. When one splitter closes
            // a segment it clears the other's buffer, and the caller resets the other's open flag.
            // A quote of the other kind inside a segment therefore stays as text: in "it's" the
            // apostrophe opens a single-quote segment, but the closing double quote adds it's and
            // cancels that segment.
            foreach (char c in msgText)
            {
                if (SplitWithMarker(lines, c, '\"', ref doubleQarnetSign, ref doubleQarnetText, ref singleQarnetText))
                {
                    singleQarnetSign = false;
                }
                if (SplitWithMarker(lines, c, '\'', ref singleQarnetSign, ref singleQarnetText, ref doubleQarnetText))
                {
                    doubleQarnetSign = false;
                }
            }
            if (lines.Count < 2)   {
                return OzProcResult.Ignored;
            }
            //check string has date or day field
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(msgText, @"(\d{4}).(\d{2}|\d{1}).(\d{2}|\d{1}) (\d{2}|\d{1}):(\d{2}|\d{1})", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            // The dots in the pattern match any character, so 2030-1-5 9:30 is found as well.
            // Matching runs over the whole text, quoted parts included, and only the first match
            // is used; DateTime.TryParse then reads it under the current culture.
            if (!match.Success)
            {
                return OzProcResult.Ignored;
            }

            DateTime result;
            if (!DateTime.TryParse(match.Value, out result))
            {
                return OzProcResult.Ignored;
            }

            if (DateTime.Now > result)
            {
                return OzProcResult.Ignored;
            }
            else
            {
                // The existence check and the add share one lock, so two schedule commands with
                // the same name handled here at once cannot both pass the check.
                lock (_sync)
                {
                    if (OzOneTimeTaskManager.Instance.Select().Query().Exists((x)=> x.Name == lines[0]))
                    {
                        return OzProcResult.Ignored;
                    }
                    var task = new OzOneTimeTask(lines, result);
                    OzOneTimeTaskManager.Instance.Add(task);
                }
            }

            return OzProcResult.Processed;
        }

        /// <summary>
        /// Tracks one quote character: while sign is set, every character other than the marker is
        /// appended to s. Each marker flips sign. A closing marker adds s to lines only if it is
        /// non-empty, so "" adds nothing; it then clears s and the other quote's buffer t and
        /// returns true.
        /// </summary>
        private bool SplitWithMarker(List<string> lines, char ch, char marker, ref bool sign, ref string s, ref string t)
        {
            if (sign && ch != marker)
            {
                s += ch;
            }
            if (ch == marker)
            {
                sign = !sign;
                if (!sign)
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        lines.Add(s);
                    }
                    s = string.Empty;
                    t = string.Empty;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Guards singleton creation and the check-then-change sequences on the one-time task list
        /// in In and ScheduleStringParser.
        /// </summary>
        private static readonly object _sync = new object();
        private static string datePaterns = @"(\d{4}).(\d{2}|\d{1}).(\d{2}|\d{1}) (\d{2}|\d{1}):(\d{2}|\d{1})";
        private System.Timers.Timer lastRun;
        /// <summary>
        /// Upper end of the last window given to repeated tasks. The next window starts here, so
        /// consecutive windows meet, and LastRun_Elapsed reads it to detect a stall.
        /// </summary>
        private DateTime _lastCheck;
        /// <summary>
        /// Set while either task loop runs; both loops test it before and inside the lock on
        /// _syncScheduledExecution.
        /// </summary>
        private bool _isRunning = false;
        private OzHeartBeatEntry _entry;
        /// <summary>
        /// Counts consecutive health checks that found the minute job late; an on-time check resets
        /// it to zero.
        /// </summary>
        private uint warningDisabled = 0;
        private object _syncScheduledExecution;

        /// <summary>
        /// The order matters. The lock object must exist before the background callback can run,
        /// logging must exist before the first log call, and _lastCheck must be set before
        /// RepeatedExecute reads it as the start of its first window.
        /// </summary>
        protected override void StartApp()
        {
            _syncScheduledExecution = new object();
            setupLogging();
            OzLogger.Log(SchedulerLogSource, LogLevel.Information, "Starting task scheduler");
            _lastCheck = OzDateTime.RoundUp(DateTime.Now, TimeSpan.FromMinutes(1));
            startHealthChecktimer();
            scheduleExecution();
        }

        private void startHealthChecktimer()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.Information, "Starting load monitor");
            this.warningDisabled = 0;
            // 150000 ms gives a health check every two and a half minutes.
            this.lastRun = new System.Timers.Timer(150000);
            this.lastRun.Elapsed += LastRun_Elapsed;
            this.lastRun.Start();
        }

        private void scheduleExecution()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.Information, "Registering tasks");
            // One job runs both passes every minute, repeated tasks first; the returned entry is
            // kept so StopApp can unschedule it.
            _entry = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzAppScheduler/scheduleExecution", ()=> {
                RepeatedExecute();
                OnTimeExecute();
            }, TimeSpan.FromMinutes(1), false);
        }

        /// <summary>
        /// Flags a stall when _lastCheck is more than five minutes old. The post-increment compares
        /// the old count, so the warning is logged from the eleventh consecutive late check onward,
        /// 25 minutes after the first.
        /// </summary>
        private void LastRun_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this._lastCheck.AddMinutes(5) < OzDateTime.Now)
            {
                if (this.warningDisabled++ >= 10)
                {
                    OzLogger.Log(this.LogSources, LogLevel.Warning, "The last scheduled task lookup happened more then 5 minutes ago! The system might be overloaded");
                }
            }
            else
            {
                this.warningDisabled = 0;
            }
        }

        /// <summary>
        /// Stops the health timer and the minute job. StartApp must have run first, because lastRun
        /// and _entry are set there.
        /// </summary>
        protected override void StopApp()
        {
            OzLogger.Log(SchedulerLogSource, LogLevel.Information, "Unegistering tasks");
            this.lastRun.Stop();
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_entry);
        }

        /// <summary>
        /// Calls Execute on every stored one-time task; each task checks its own time and, once it
        /// is due, sends its message and removes itself. A call that sees _isRunning set returns at
        /// once instead of waiting for the lock.
        /// </summary>
        private void OnTimeExecute()
        {
            if (_isRunning)
            {
                return;
            }

            lock (_syncScheduledExecution)
            {
                if (_isRunning)
                {
                    return;
                }

                List<OzOneTimeTask> all = OzOneTimeTaskManager.Instance.Select().Query();
                if (all.Count == 0)
                {
                    return;

                }
                _isRunning = true;
                foreach (OzOneTimeTask task in all)
                {
                    task.Execute();
                }
                _isRunning = false;
            }
        }

        /// <summary>
        /// Gives every repeated task the window from _lastCheck to now and then moves _lastCheck to
        /// now. For example, with _lastCheck at 10:01 and now at 10:02, each task gets
        /// Execute(10:01, 10:02) and the next window starts at 10:02.
        /// </summary>
        private void RepeatedExecute()
        {
            if (_isRunning)
            {
                OzLogger.Log(SchedulerLogSource, LogLevel.Information, AppName + " app still running.");
                return;
            }

            lock (_syncScheduledExecution)
            {
                if (_isRunning)
                {
                    OzLogger.Log(SchedulerLogSource, LogLevel.Information, AppName + " app still running.");
                    return;
                }

                // Now is the current time passed through OzDateTime.RoundUp with a one-minute
                // step, so it lines up with the value StartApp gave _lastCheck.
                DateTime now = OzDateTime.RoundUp(DateTime.Now, TimeSpan.FromMinutes(1));
                List<OzRepeatedTask> automaticTasks = OzRepeatedTaskManager.Instance.Select().Query();
                OzLogger.Log(SchedulerLogSource, LogLevel.Information, "Checking if tasks are due (" + automaticTasks.Count + " tasks). Checking for interval: "+_lastCheck + " - " + now);

                // Advancing the window even with no tasks keeps a task added later from being
                // given the whole idle period as one window.
                if (automaticTasks.Count == 0)
                {
                    _lastCheck = now;
                    return;
                }

                // If the rounded minute has not moved since the last pass, no window is handed
                // out.
                if (now == _lastCheck)
                {
                    return;
                }
 

                _isRunning = true;
                foreach (OzRepeatedTask task in automaticTasks)
                {
                    task.Execute(_lastCheck, now);
                }
                _isRunning = false;

                _lastCheck = now;
            }
        }

        public const string PageName_Calendar = "Calendar";
        public const string PageName_Log = "Log";
        public const string PageName_Day = "Days";

        /// <summary>
        /// The root node must exist first, because CreateAppPages adds its menus under AppSitemap.
        /// </summary>
        public override void CreatePages()
        {
            CreateRootNode();
            this.CreateAppPages();
        }

        /// <summary>
        /// Creates the hidden app node, open only to the administrators group. It gets a title bar
        /// with this app as its init parameter, a toolbar holding a clock that hides on small
        /// screens, and the app menu.
        /// </summary>
        private void CreateRootNode()
        {
            this.AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Hidden, "");
            this.AppSitemap.Prefix = this.AppName;
            this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            OzGPC_SessionContainer<OzGPC_TitleBarWithX> title = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            title.InitParam = new object[]
            {
                this
            };
            this.AppSitemap.SetTitle(title);

            OzGPC_DateTimeClock dateTimeClock = new OzGPC_DateTimeClock();
            dateTimeClock.HideIfScreenSmall = true;
            dateTimeClock.CSS.Box.MarginTop = "-20px";
            dateTimeClock.CSSUpdate();
            this.AppSitemap.SetToolbar(new OzGPC_Toolbar_TaskScheduler(this, dateTimeClock));
            this.AppSitemap.SetMenu(new OzGPC_AppMenu(this.CreateMenu()));
        }

        /// <summary>
        /// Builds the File menu with Home, Calendar, Days and Preferences, and the Help menu with
        /// the log page; the page-name constants double as node names.
        /// </summary>
        private void CreateAppPages()
        {
            OzGSN gsnFile = this.AppSitemap.AddChild("File", OzVisibility.Visible, "");
            gsnFile.AddChildType("Home", typeof(Page_Scheduler_Home), OzVisibility.Guest, "Home.svg", OzSessionType.Normal);
            gsnFile.AddChildType(PageName_Calendar, typeof(Page_Scheduler_Calendar), OzVisibility.Guest, "SchedulerCalendar.svg",OzSessionType.Normal);
            gsnFile.AddChildType(PageName_Day, typeof(Page_Scheduler_Days), OzVisibility.Guest, "Sun_with_Glasses_top_menu.svg", OzSessionType.Normal);
            gsnFile.AddSeparator();
            gsnFile.AddChildType("Preferences", typeof(Page_Scheduler_Details), OzVisibility.Guest, "Cog_TypeIcon.svg", OzSessionType.Normal);
            OzGSN gsnHelp = this.AppSitemap.AddChild("Help", OzVisibility.Visible, "");
            gsnHelp.AddChildType(PageName_Log, typeof(Page_Scheduler_Log), OzVisibility.Guest, "Log_top_menu.svg", OzSessionType.Normal);
        }
    }

    public class Page_Scheduler_Details : OzGPC_Container
    {
        public Page_Scheduler_Details()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
        }

        /// <summary>
        /// Builds the content through GPC_Details_Main on the first request only; later requests
        /// reuse it.
        /// </summary>
        public override void IndexB(OzHttpRequestParams p)
        {
            if (this.Content != null)
            {
                base.IndexB(p);
                return;
            }

            OzGPC gpc = OzAppScheduler.Instance.GPC_Details_Main(p);

            this.Content = gpc;
            base.IndexB(p);
        }
    }

    [OzA_NiceTypeName("Calendar")]
    public class OzFeatureCalendar : OzFeature
    {
        /// <summary>
        /// Gives OzCalendarDay the special-day type selector and registers OzCalendarDayEditable as
        /// a type that selector can offer.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            OzEntityDescription.Create(typeof(OzCalendarDay)).TypeSelector = typeof(OzTypeSelector_SpecialDay);
            OzTypeSelector_Reg<OzCalendarDay>.RegisterType(typeof(OzCalendarDayEditable));
        }

        private static OzFeatureCalendar _instance = null;
        private static readonly object _sync = new object();

        /// <summary>
        /// Double-checked creation like the other singletons here, returning from inside the lock
        /// when another thread already created the instance.
        /// </summary>
        public static OzFeatureCalendar Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    _instance = new OzFeatureCalendar();
                    return _instance;
                }
            }
        }

        protected OzFeatureCalendar()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
            };
        }
    }

    /// <summary>
    /// Adds no types, adds the calendar feature, and installs the scheduler app under
    /// Administrative Tools, off the desktop, only if it is not yet installed.
    /// </summary>
    public class RalleTix_Scheduler : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureCalendar.Instance);
        }

        public override void CreateApps(object context)
        {
            OzAppScheduler.Instance.CanInstallOnDesktop = false;
            OzAppScheduler.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppScheduler.Instance);
        }
    }
}
