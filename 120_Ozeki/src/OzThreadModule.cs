/*
 * Runs a named background worker that owns one OS thread and feeds it messages through two
 * concurrent queues: a high-priority queue that is always drained first, and a postponed queue
 * that most posts use by default. Any thread may post a message or a job; posting enqueues it and
 * sets a manual-reset event, and the worker loop waits on that event, pops one message at a time
 * and dispatches it by id to built-in handlers, job runners or scheduled-job actions. Scheduled
 * jobs are registered with a heartbeat service under ids counting up from 1000, and when a message
 * with such an id arrives the job's action is run on the thread pool. Stopping posts three
 * messages in a fixed order (drop scheduled jobs, raise the stop event, set the stopped flag) and
 * then waits on an event that the thread sets when its loop exits. Disposal stops the thread first
 * and only then tears down the history lists, scheduled jobs, both queues and the wake-up event.
 */
using Ozeki.Internals;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// A module made with the parameterless constructor has no queues, so stopNow reports true and
    /// every post is dropped; the name constructor or Create must be used to get a working
    /// instance.
    /// </summary>
    [DataContract(Name = "OzThreadModule", Namespace = "Ozeki")]
    [Serializable]
    [OzA_NiceTypeName("Thread")]
    [OzA_Description("A thread is an autonomous process in your system that executes a task list in the background.")]
    [OzA_Icon("Threads_TypeIcon.svg")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form,
    CheckBoxVisible = OzVisibility.Hidden, 
    DeleteButtonVisible = OzVisibility.Hidden)]
    public class OzThreadModule : OzManagedItemWithDetails, IComparable, IOzTabpageProvider, IOzThread, IDisposable
    {
        /// <summary>
        /// Static, so a single log source is shared by every thread module; per-instance logging
        /// goes through LogSource instead.
        /// </summary>
        public static OzLogSource logSourceTM = OzLogSource.Create("OzThreadModule");
        private static readonly Object sync = new Object();
        /// <summary>
        /// Guards the _started/_stopped test-and-set in isStarted and the check-then-stop sequence
        /// in StopAndWait, so two callers cannot both start or both stop the thread.
        /// </summary>
        private readonly object _startedLock = new object();

        #region Thread1 members
        /// <summary> Constructor </summary>
        public OzThreadModule()
        {
        }

        /// <summary> Constructor </summary>
        public OzThreadModule(string name)
        {
            Name = name;
            CreateDate = OzDateTime.Now;
            createMessageHistory();
            _messageQueue = new ConcurrentQueue<OzThreadMessage>();
            _postponedMessageQueue = new ConcurrentQueue<OzThreadMessage>();
            // The event starts unsignaled, so the worker blocks in its first wait until something
            // is posted; DoExecute posts WM_STARTED to itself, which wakes it.
            _messageAvailable = new ManualResetEvent(false);
            _lastLogged = false;
            CanLogSlowExecution = true;
            scheduledJobs = new Dictionary<int, OzHeartBeatEntry>();
            // Registration with the manager is undone by unregisterThread, which runs when the
            // loop exits and again during disposal.
            OzThreadModuleManager.Instance.registerThread(this);
            // Lets a boot-loader stop wake an idle loop; SafeDispose removes this handler before
            // the event is disposed.
            BootLoader.OnStopRequested += BootLoader_OnStopRequested;
        }

        public static OzThreadModule Create(string name)
        {
            // A null or empty name is replaced by the fixed default "Connection.", so several
            // modules made this way share that name.
            if (string.IsNullOrEmpty(name))
            {
                name = "Connection.";
            }
            return new OzThreadModule(name);
        }

        /// <summary>
        /// Set by Start and cleared by WaitUntilStopped after a successful wait, or by
        /// disposeThread.
        /// </summary>
        public System.Threading.Thread thread; // thread object
        /// <summary>
        /// High-priority queue; popMessageFromQueue takes from it whenever it is non-empty, before
        /// looking at the postponed queue.
        /// </summary>
        ConcurrentQueue<OzThreadMessage> _messageQueue; // Queue of messages to process 
        /// <summary>
        /// Postponed (low-priority) queue; PostMessage uses it unless priority is true, and so do
        /// RequestStop and the RunJob methods other than RunPriorityJobSync.
        /// </summary>
        ConcurrentQueue<OzThreadMessage> _postponedMessageQueue; // Queue of messages to process 
        /// <summary>
        /// When set, it replaces the global handler for this module: HandleException calls the
        /// local handler if present and the global one only otherwise.
        /// </summary>
        public OnThreadModuleException LocalExceptionHandler = null;
        public static OnThreadModuleException GlobalExceptionHandler = null;
        public bool DebugInfoRequested = false;

        [OzA_List("Thread name")]
        [OzA_Details_ControlTable("Name", Section = "Thread", Order = 0)]
        public string ThreadName { get { return Name; } }

        /// <summary>
        /// Sums both queues, treating a null queue as 0, so it reads 0 after disposal instead of
        /// throwing.
        /// </summary>
        [OzA_List("Waiting", Order = 11)]
        public int messageCount 
        { get 
            {
                int result = 0;
                if (_messageQueue != null) result += _messageQueue.Count;
                if (_postponedMessageQueue != null) result += _postponedMessageQueue.Count;
                return result;
            } 
        }

        [OzA_Details_ControlTable("High priority", Section = "Messages", Order = 20)]
        public int messageQueueCount
        {
            get
            {
                if (_messageQueue == null) return 0;
                return _messageQueue.Count;
            }
        }

        [OzA_Details_ControlTable("Low priority", Section = "Messages", Order = 30)]
        public int postponedMessageQueueCount
        {
            get
            {
                if (_postponedMessageQueue == null) return 0;
                return _postponedMessageQueue.Count;
            }
        }

        [OzA_Details_ControlTable("Created", Section = "Messages", Order = 40)]
        [OzA_List("Created", Order = 9)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Incremented after every executeMessage call, including messages whose handler threw.
        /// </summary>
        [OzA_Details_ControlTable("Processed", Section = "Messages", Order = 40)]
        [OzA_List("Processed", Order = 10)]
        public UInt64 processedMessageCount { get; set; }
        /// <summary>
        /// Filled only while CacheHistory is true and capped at the last 100 messages; set to null
        /// on disposal.
        /// </summary>
        public List<OzThreadMessage> MessageHistory { get; private set; }
        public List<OzThreadMessage> SlowMessageHistory { get; private set; }

        /// <summary>
        /// Identity (thread hash code) of the one thread allowed to consume messages; -1 means
        /// nobody has claimed it yet.
        /// </summary>
        protected int _firstThreadCallingGetMessage = -1; // Valami nem jó, ha a GetMessage funkciót több szálból meghívják
        object ThreadIdLock = new object();
        /// <summary>
        /// Set once DoExecute's loop exits; WaitUntilStopped blocks on it.
        /// </summary>
        protected ManualResetEvent ModuleStopped = new ManualResetEvent(false);

        private void DoOnMessage(OzThreadMessage threadMessage)
        {
            OnMessage(threadMessage);
        }
        /// <summary>
        /// Virtual so derived modules can handle their own ids; any id not matched here is looked
        /// up as a scheduled-job id. WM_STOP sets _stopped, which makes stopNow true, so the drain
        /// loop ends right after this message.
        /// </summary>
        protected virtual void OnMessage(OzThreadMessage threadMessage)
        {
            switch(threadMessage.MessageId)
            {
                case WM_STARTED: CallOnStartRequested(); break;
                case WM_REMOVESCHEDULEDJOBS: removeAllScheduledJobs(); break;
                case WM_STOPREQUESTED: CallOnStopRequested(); break;
                case WM_STOP: _stopped = true; _started = false; break;
                // MessageParam1 must be an Action for both job ids; anything else throws
                // InvalidCastException here, which executeMessage catches and reports.
                case WM_RUNJOB_ASYNC: processStartAsync(threadMessage.SenderFunctionName, (Action)threadMessage.MessageParam1); break;
                case WM_RUNJOB_SYNC: processStartSync(threadMessage.SenderFunctionName, (Action)threadMessage.MessageParam1); break;
                default: runScheduledJob_WhenPostMessageWithIdReceived(threadMessage); break;
            }
        }

        /// <summary>
        /// Orders modules by ThreadName; for null or non-module objects it returns -1, so this
        /// module counts as the smaller one.
        /// </summary>
        public override int CompareTo(object obj)
        {
            OzThreadModule objtmp = obj as OzThreadModule;
            if (objtmp != null)
            {
                return ThreadName.CompareTo(objtmp.ThreadName);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns a snapshot list, so the caller can enumerate it while the worker keeps
        /// dequeuing; true selects the postponed queue.
        /// </summary>
        public List<OzThreadMessage> GetMessageListCopy(bool postponed)
        {
            if (postponed)
            {
                return _postponedMessageQueue.ToList();
            }
            else
            {
                return _messageQueue.ToList();
            }
        }

        /// <summary>
        /// Once stopNow is true the queue counts are no longer reported; the recorded dispose stack
        /// trace is shown if one was saved.
        /// </summary>
        public override string ToString()
        {
            if (stopNow())
            {
                if (disposeStackTrace != null)
                    return ("Thread '" + ThreadName + " was disposed! " + disposeStackTrace);
                else
                    return "The thread was not initialized";
            }
            else
                return ("Thread '" + ThreadName + "', Q:" + messageQueueCount.ToString() + "+" + postponedMessageQueueCount.ToString());
        }

        object _DebugSync = null;
        bool _Debug = false;
        /// <summary>
        /// Signaled by every post and by a boot-loader stop; the consumer resets it just before
        /// draining, so a post made during draining signals it again.
        /// </summary>
        ManualResetEvent _messageAvailable = null;
        /// <summary>
        /// Holds the running message's sender function name while its handler executes, and null
        /// between messages.
        /// </summary>
        string CurrentlyExecuting = null;
        bool _executeRunning = false;
        string _lastExecuted = null;
        public OzThreadMessage LastMessage = null;
        /// <summary>
        /// Timeout in milliseconds used by Kill (when given 0) and by SafeDispose.
        /// </summary>
        const int DEFAULT_THREAD_TIMEOUT = 500; // on thread disposal

        /// <summary>
        /// After this call posts no longer go through the queues: InnerPostMessage runs each
        /// message at once on the posting thread, serialized by _DebugSync. _DebugSync stays null
        /// until Debug is called.
        /// </summary>
        public void Debug()
        {
            _DebugSync = new object(); 
            _Debug = true;
        }
        private void DebugPostMessage(OzThreadMessage thrMsg)
        {
            lock (_DebugSync)
            {
                executeMessage(thrMsg);
            }
        }

        private OzLogSource _logSource = null;

        /// <summary>
        /// Created lazily on first read; the slow-execution and queue-size loggers read _logSource
        /// directly, so they write to it only if something has already created it.
        /// </summary>
        public OzLogSource LogSource
        {
            get
            {
                if (_logSource == null)
                {
                    _logSource = OzLogSource.Create("Thread " + Name);
                }
                return _logSource;
            }
        }

        /// <summary>
        /// Controls only logSlowExection, which is reached when a synchronous job runs longer than
        /// 3 seconds.
        /// </summary>
        public bool CanLogSlowExecution;
        /// <summary>
        /// Raised on the worker thread when it handles WM_STARTED, the message DoExecute posts to
        /// itself on startup.
        /// </summary>
        public event EventHandler<EventArgs> OnStartRequested;
        protected virtual void CallOnStartRequested()
        {
            OnStartRequested.Raise(this);
        }

        /// <summary>
        /// Raised on the worker thread for WM_STOPREQUESTED, which RequestStop posts after the
        /// message that clears scheduled jobs.
        /// </summary>
        public event EventHandler<EventArgs> OnStopRequested;
        void CallOnStopRequested()
        {
            OnStopRequested.Raise(this);
        }

        /// <summary>
        /// Raised on the worker thread when a drain pass ends because both queues were found empty.
        /// </summary>
        public event EventHandler<EventArgs> OnReadyForBackground;
        void CallOnReadyForBackground()
        {
            OnReadyForBackground.Raise(this);
        }

        /// <summary>
        /// When false, no message history is kept, LastMessage is not updated, and
        /// logSlowMessageExecution returns before checking LogExecutionTimes.
        /// </summary>
        public bool CacheHistory = false;
        public bool LogExecutionTimes = false;

        /// <summary>
        /// Runs a single message on the calling thread: records it, times it with
        /// Environment.TickCount, dispatches it through OnMessage, then hands the timing to the
        /// performance manager and the slow-history logger. A handler exception skips the timing
        /// steps and goes to processExection, but the processed count is still incremented.
        /// </summary>
        private void executeMessage(OzThreadMessage messageToProcess)
        {
            LastExecuted = messageToProcess.SenderFunctionName;
            try
            {
                addMessageToHistory(messageToProcess);
                // Timing is in milliseconds from TickCount; the later subtraction still gives the
                // right duration when the counter wraps, because int arithmetic is unchecked by
                // default.
                messageToProcess.Executestarted = Environment.TickCount;
                CurrentlyExecuting = messageToProcess.SenderFunctionName;
                DoOnMessage(messageToProcess);
                CurrentlyExecuting = null;
                messageToProcess.Executecompleted = Environment.TickCount;
                OzThreadPerformanceManager.Instance.Measure(messageToProcess);
                logSlowMessageExecution(messageToProcess);
                messageToProcess = null;
            }
            catch (Exception e)
            {
                processExection(e, messageToProcess);
            }

            processedMessageCount++;
        }

        /// <summary>
        /// Drains messages until the queues are empty, a stop is seen, or maxIterations is used up.
        /// -1 means no limit, and the short-circuit skips the decrement. With 2, the checks go
        /// 2&gt;0 then 1&gt;0, so two messages run and the third check, 0&gt;0, ends the loop.
        /// Returns false only if something inside the try throws.
        /// </summary>
        protected bool GetMessages(int maxIterations)
        {
            bool tmp;
            bool processMessage;
            OzThreadMessage msg;
            // Sits outside the try, so a call from a second thread throws out of GetMessages to
            // Execute and on to DoExecute's catch.
            verifySystemIntegrity();
            try
            {
                // Wait, then reset before popping: a message posted while the loop is draining
                // sets the event again, so the next wait returns at once and that message is not
                // stranded.
                _messageAvailable.WaitOne();
                _messageAvailable.Reset();
                processMessage = false;
                tmp = true;

                while (tmp && !stopNow() && (maxIterations == -1 || maxIterations-- > 0))
                {
                    // tmp becomes the "more messages" result of each pop, so the loop also stops
                    // as soon as a pop leaves both queues empty.
                    msg = popMessageFromQueue(out tmp, out processMessage);
                    if (processMessage)
                    {
                        executeMessage(msg);
                    }
                }

                // tmp is false only when the last pop left both queues empty, which is the point
                // where the module reports it is idle.
                if (!tmp)
                {
                    CallOnReadyForBackground();
                }

                if (tmp)
                {// calling manualresetevent's set twice doesnt help, so we must check the queue again 
                    _messageAvailable.Set();
                }
                return true;

            }
            catch
            {
                // Execute ignores this result and simply loops, so a swallowed failure here just
                // leads to another wait.
                return false;
            }
        }

        private bool stopNow()
        {
            // The null-queue check covers both a disposed module and one built with the
            // parameterless constructor.
            return (_stopped || IsDisposed || CyneTra.IsStopping || _messageQueue == null);
        }

        bool _started;
        protected bool _stopped;

        /// <summary>
        /// Fixed ids dispatched in OnMessage; scheduled jobs get ids counting up from
        /// WM_SCHEDULE_JOBSTART (1000), and an id that is neither fixed nor scheduled is ignored by
        /// the default branch.
        /// </summary>
        const int WM_STARTED = 101;
        const int WM_REMOVESCHEDULEDJOBS = 501;
        const int WM_STOPREQUESTED = 502;
        const int WM_STOP = 503;
        const int WM_NULL = 600;
        const int WM_RUNJOB_SYNC = 700;
        const int WM_RUNJOB_ASYNC = 701;
        const int WM_SCHEDULE_JOBSTART = 1000;
        public const int WM_APP = 10000;

        /// <summary>
        /// Label passed to HandleException so the report says which stage of the loop failed.
        /// </summary>
        string _executeLocation = "Undefined execution.";
        public string Healthdetails = string.Empty;
        int _lastErrorTimeStamp = Environment.TickCount;

        /// <summary>
        /// Thread entry point. WM_STARTED is posted to the postponed queue, so any high-priority
        /// messages already queued run before the start event is raised. If Execute throws, the
        /// error is reported, the thread sleeps 1 s so repeated failures do not spin, Healthdetails
        /// records the time, message and stack, and the loop calls Execute again. When the loop
        /// exits it sets ModuleStopped and unregisters from the manager.
        /// </summary>
        private void DoExecute()
        {
            _executeRunning = true;
            PostMessage(this, WM_STARTED);
            while (!stopNow())
            {
                try
                {
                    _executeLocation = "Customized execution.";
                    Execute();
                }
                catch (Exception ex2)
                {
                    HandleException(ex2, _executeLocation);
                    Thread.Sleep(1000);
                    Healthdetails = DateTime.Now.ToString() + " " + ex2.Message + "\r\n " + ex2.StackTrace;
                    _lastErrorTimeStamp = Environment.TickCount;
                }
            }
            ModuleStopped.Set();
            _executeRunning = false;
            unregisterThread();
        }
        /// <summary>
        /// Claims message consumption for the current thread by overwriting the stored id under the
        /// lock, so verifySystemIntegrity passes on this thread from then on.
        /// </summary>
        protected void Execute()
        {
            _executeLocation = "Default execution.";
            lock (ThreadIdLock)
            {
                _firstThreadCallingGetMessage = Thread.CurrentThread.GetHashCode();
            }
            while (!stopNow())
                GetMessages(-1); // THIS RESETS EVENT AND THEN WAITS FOR THE NEW ONE
        }

        /// <summary>
        /// Counts only queued messages; a message that is currently executing does not make the
        /// module busy.
        /// </summary>
        public bool Busy()
        {
            if (_messageQueue.Count > 0)
                return true;

            if (_postponedMessageQueue.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The fast path skips the lock once this thread is the owner. The first thread to arrive
        /// while the id is -1 becomes the owner, and any other thread gets a critical log entry and
        /// an exception.
        /// </summary>
        private void verifySystemIntegrity()
        {
            int current = Thread.CurrentThread.GetHashCode();
            if (_firstThreadCallingGetMessage == current)
            {
                return;
            }
            lock (ThreadIdLock)
            {
                if (_firstThreadCallingGetMessage == -1)
                {
                    _firstThreadCallingGetMessage = current;
                    return;
                }
                string s = "CRITICAL ERROR: multiple threads are using the getMessages() function!";
                OzLogger.Log(LogSource, LogLevel.Critical, s);
                throw new Exception(s);
            }
        }

        /// <summary>
        /// Pops at most one message per call, preferring the high-priority queue. moreMessages
        /// reflects the queues after the pop: with 1 high and 2 postponed queued, the calls return
        /// the high message (more=true), the first postponed (more=true), then the last one
        /// (more=false). If both are empty, msg is null and processMessage is false. The lock on
        /// _messageQueue is the same one PostMessageIfNotInQueue takes.
        /// </summary>
        private OzThreadMessage popMessageFromQueue(out bool moreMessages, out bool processMessage)
        {
            moreMessages = false;
            processMessage = false;
            OzThreadMessage msg = null;
            if (_messageQueue == null) return null;

            lock (_messageQueue)
            {
                if (_messageQueue.Count > 0)
                {
                    processMessage = true;
                    _messageQueue.TryDequeue(out msg);
                }
                else if (_postponedMessageQueue.Count > 0)
                {
                    processMessage = true;
                    _postponedMessageQueue.TryDequeue(out msg);
                }
                if (_messageQueue.Count > 0 || _postponedMessageQueue.Count > 0)
                {
                    moreMessages = true;
                }
            }
            return msg;
        }

        /// <summary>
        /// LastMessage is set only by addMessageToHistory, so the critical log line and the
        /// ExecutionResult text exist only when CacheHistory is on; otherwise HandleException
        /// receives an empty info string.
        /// </summary>
        private void processExection(Exception e, OzThreadMessage messageToProcess)
        {
            OzLoggerAdvanced.LogException(base.M.LogSource, e, "An error occured ");
            string s = string.Empty;
            if (LastMessage != null)
            {
                s = "MSG: " + ToString() + "; " + LastMessage?.ToString() + "; ";
                LastMessage.ExecutionResult = e.ToString();
                messageToProcess.Executecompleted = Environment.TickCount;
                OzLogger.Log(LogSource, LogLevel.Critical, s);
            }
            HandleException(e, s);
        }

        /// <summary>
        /// Builds a one-line report such as "Worker (Some.Type/Run) -
        /// System.InvalidOperationException: text, info" from the thread name, the throwing method
        /// and the exception. Only one handler is called (local before global), and any exception a
        /// handler throws is swallowed so it cannot break the worker loop.
        /// </summary>
        private void HandleException(Exception ex, string info)
        {
            string fn = string.Empty;
            string mn = string.Empty;
            string ex_type = string.Empty;

            Type exType = ex.GetType();
            if(exType != null)
            {
                ex_type = exType.FullName;
            }
            if (ex.TargetSite != null)
            {
                if(ex.TargetSite.DeclaringType != null)
                    fn = ex.TargetSite.DeclaringType.ToString();

                mn = ex.TargetSite.Name;
            }
            string err_msg = ThreadName + " (" + fn + "/" + mn + ") - " + ex_type + ": " + ex.Message + ", " + info;
            if (LocalExceptionHandler != null)
            {
                try
                {
                    LocalExceptionHandler(err_msg);
                }
                catch
                {
                }
            }
            else if (GlobalExceptionHandler != null)
            {
                try
                {
                    GlobalExceptionHandler(err_msg);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Written on the worker thread for every executed message, and each write raises a
        /// property-changed notification for the UI; it reads "Unknown" before the first message.
        /// </summary>
        [OzA_List("LastExecuted", Label = "Last function", Order = 100, Width = "400px")]
        [OzA_Details_ControlTable("LastExecuted", Section = "Messages", Label = "Last executed")]
        public string LastExecuted
        {
            get
            {
                return _lastExecuted ?? "Unknown";
            }
            set
            {
                _lastExecuted = value;
                CallOnPropertyChanged("LastExecuted");
            }

        }
               

        #region IOzTabpageProvider
        /// <summary>
        /// Supplies three detail tabs: the two queue viewers (true selects the postponed queue) and
        /// the scheduled-job viewer.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();

            var threadLowPriorityGpc = new OzGPC_Threads_MessageQueueViewer(this, true);
            var threadLowPriorityTab = new OzProvidedTabPage("Low priority", threadLowPriorityGpc, "task_manager_top_menu.png", OzVisibility.Visible, "OzBlueControlButton OzControlButton", true);
            tabs.Add(threadLowPriorityTab);

            var threadHighPriorityGpc = new OzGPC_Threads_MessageQueueViewer(this, false);
            var threadHighPriorityTab = new OzProvidedTabPage("High priority", threadHighPriorityGpc, "task_manager_top_menu.png", OzVisibility.Visible, "OzBlueControlButton OzControlButton", true);
            tabs.Add(threadHighPriorityTab);

            var scheduledJobsGPC = new OzGPC_Threads_ScheduledJobViewer(this);
            var scheduledJobsTab = new OzProvidedTabPage("Scheduled", scheduledJobsGPC, "clock.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", true);
            tabs.Add(scheduledJobsTab);

            return tabs;
        }
        #endregion

        // Public methods for IOzThread

        public Thread GetOSThread()
        {
            return thread;
        }

        public void Launch() 
        {
            // Starts at normal priority; isStarted makes any later call a no-op while the module
            // is running.
            Start();
        }

        public void Kill(int timeout = 0, bool waitForStop = true)
        {
            // With waitForStop, a timeout of 0 becomes 500 ms and disposeThread unregisters, stops
            // and waits. Without it, the stop messages are posted and _stopped is set at once, so
            // the loop leaves at its next check and the posted messages run only if they are
            // popped before that.
            if (waitForStop)
            {
                if (timeout == 0) { timeout = DEFAULT_THREAD_TIMEOUT; }
                disposeThread(timeout);
            }
            else
            {
                RequestStop();
                _stopped = true;
            }
        }

        public void ExcuteOnThread(string source, System.Action action)
        {
            // Only queues the action as a synchronous job on the worker; it does not wait for the
            // action to finish.
            RunJobSync(source, action); 
        }

        public bool IsAlive()
        {
            // Reports false as soon as the module is stopped, disposed or has no thread, even if
            // the OS thread has not exited yet.
            if (thread == null)
            { return false; }
            else if (IsStopped())
            { return false; }
            else if (stopNow())
            { return false; }
            else
            { return thread.IsAlive; }
        }

        #endregion

        #region Internal
        void logSlowExection(string source)
        {
            // Writes to the background feature log always, and to this thread's log only if it has
            // been created.
            if (!CanLogSlowExecution) return;
            string msg = "Function evaluation took more than 3 seconds at " + source;
            OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, msg);
            if (_logSource != null)
            {
                OzLogger.Log(_logSource, LogLevel.Error, msg);
            }
        }

        //***********************************************************************
        //*                                                                     *
        //* Message History handling                                            *
        //*                                                                     *
        //***********************************************************************
        #region Message history handling
        private void createMessageHistory()
        {
            MessageHistory = new List<OzThreadMessage>();
            SlowMessageHistory = new List<OzThreadMessage>();
        }

        private void disposeMessageHistory()
        {
            // Disposes every recorded message before removing it; the list is then set to null,
            // and addMessageToHistory returns early from then on.
            if (MessageHistory == null) return;
            while (MessageHistory.Count > 0)
            {
                MessageHistory[0].Dispose();
                MessageHistory.RemoveAt(0);
            }
            MessageHistory.Clear();
            MessageHistory = null;
        }

        private void disposeSlowMessageHistory()
        {
            if (SlowMessageHistory == null) return;
            while (SlowMessageHistory.Count > 0)
            {
                SlowMessageHistory[0].Dispose();
                SlowMessageHistory.RemoveAt(0);
            }
            SlowMessageHistory.Clear();
            SlowMessageHistory = null;
        }
        private void addMessageToHistory(OzThreadMessage messageToProcess)
        {
            // This is the only place LastMessage is assigned, so LastMessage stays at its previous
            // value whenever caching is off.
            if (!CacheHistory) return;
            if (MessageHistory == null) return;
            LastMessage = messageToProcess;
            lock (MessageHistory)
            {
                MessageHistory.Add(LastMessage);
                // Keeps the 100 most recent messages by dropping the oldest from the front.
                while (MessageHistory.Count > 100)
                {
                    MessageHistory.RemoveAt(0);
                }
            }
        }

        private void logSlowMessageExecution(OzThreadMessage messageToProcess)
        {
            // Because this returns first, LogExecutionTimes has no effect while CacheHistory is
            // false.
            if (!CacheHistory) return;
            if (this.IsDisposed) return;
            if (LogExecutionTimes)
            {
                logExecutionTimes(messageToProcess);
            }
            // If more than 300ms, the functions takes too long and we put it in the slow history
            if (messageToProcess.Executecompleted - messageToProcess.Executestarted <= 300)
            {
                return;
            }
            lock (MessageHistory)
            {
                // LastMessage is the message addMessageToHistory just stored, and under
                // CacheHistory that is the one being timed.
                SlowMessageHistory.Add(LastMessage);
                while (SlowMessageHistory.Count > 100)
                {
                    SlowMessageHistory.RemoveAt(0);
                }
            }
        }

        private void logExecutionTimes(OzThreadMessage messageToProcess)
        {
            // Below 300 ms nothing is logged, 300 to 2999 ms is logged as Error, and 3000 ms or
            // more as Critical; for example 1200 ms gives an Error entry.
            int durationMS = messageToProcess.Executecompleted - messageToProcess.Executestarted;
            if (durationMS < 300) return;
            if (durationMS < 3000)
            {
                OzLogger.Log(LogSource, LogLevel.Error, (messageToProcess).ToString() + " " + durationMS.ToString() + " ms");
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Critical, (messageToProcess).ToString() + " " + durationMS.ToString() + " ms");
            }
        }

        bool _lastLogged = false;
        long _lastLogEvent = 0;
        /// <summary>
        /// Runs on every normal post. When both queues together hold 1000 or more messages it logs,
        /// then stays quiet for 10 s while the size stays high. Falling below 1000 clears
        /// _lastLogged, so the next time the size crosses the limit it logs at once.
        /// </summary>
        private void logTooLargeQueueSize()
        {
            if (_messageQueue == null)
            {
                return;
            }
            else if (messageQueueCount + postponedMessageQueueCount < 1000)
            {
                _lastLogged = false;
                return;
            }
            else if (_lastLogged && Math.Abs(Environment.TickCount - _lastLogEvent) < 10000)
            {
                return;
            }
            _lastLogged = true;
            _lastLogEvent = Environment.TickCount;
            OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, "Message queue size is above " + (messageQueueCount + postponedMessageQueueCount).ToString() + " for thread " + Name);
            if (_logSource != null)
            {
                OzLogger.Log(_logSource, LogLevel.Error, "Message queue size is above " + (messageQueueCount + postponedMessageQueueCount).ToString() + " for thread " + Name);
            }
        }

        #endregion

        #region DisposeStackTrace
        /// <summary>
        /// Saved as plain strings so ToString can still describe a disposed module without touching
        /// other objects.
        /// </summary>
        string disposeStackTrace; // we are not allowed to present managed objects after disposing
        string stopRequestStackTrace; // we are not allowed to present managed objects after disposing

        void savedisposeStackTrace()
        {
            // Capturing and logging the trace is best-effort; any failure is swallowed so it
            // cannot disturb disposal.
            try
            {
                disposeStackTrace = Environment.StackTrace;
                if (_logSource != null)
                {
                    OzLogger.Log(_logSource, LogLevel.Info, "Dispose requested at " + disposeStackTrace.ToString());
                }
            }
            catch
            {
            }
        }

        void saveStopRequestStackTrace()
        {
            // Same best-effort pattern as the dispose trace, logged at Info only if the thread log
            // exists.
            try
            {
                stopRequestStackTrace = Environment.StackTrace;
                if (_logSource != null)
                {
                    OzLogger.Log(_logSource, LogLevel.Info, "Stop requested at " + stopRequestStackTrace.ToString());
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Communication parts (user -> thread)
        /// <summary> Current queue size </summary>
        public int QueueSize
        {
            get
            {
                return (PriorityQueueSize + NormalQueueSize);
            }
        }

        /// <summary> Priority queue size </summary>
        public int PriorityQueueSize
        {
            get
            {
                if (_messageQueue == null) return 0;
                return _messageQueue.Count;
            }
        }

        /// <summary> normal priority queue size </summary>
        public int NormalQueueSize
        {
            get
            {
                if (_postponedMessageQueue == null) return 0;
                return _postponedMessageQueue.Count;
            }
        }

        public void PostPriorityMessage(object sender, int messageId, object messageParam1, object messageParam2)
        {
            // Always goes to the high-priority queue, ahead of everything waiting in the postponed
            // queue.
            PostMessage(sender, messageId, messageParam1, messageParam2, true);
        }

        public void PostPostponedMessage(object sender, int messageId, object messageParam1, object messageParam2)
        {
            PostMessage(sender, messageId, messageParam1, messageParam2, false);
        }

        public OzThreadMessage PostMessage(object sender, int messageId, object messageParam1 = null, object messageParam2 = null, bool priority = false, string function = "")
        {
            // sender.ToString() is evaluated before the try in MasterPostMessage, so a null sender
            // throws to the caller. The returned message lets the caller inspect it later, for
            // example its ExecutionResult.
            OzThreadMessage thrMsg = new OzThreadMessage(sender.ToString(), messageId, messageParam1, messageParam2, function);
            MasterPostMessage(sender, thrMsg, priority);
            return thrMsg;
        }

        /// <summary>
        /// The message is enqueued before the event is set, so a woken consumer always finds it.
        /// Every exception is swallowed, so a failed post is silent; after disposal the null event
        /// makes this return without signaling.
        /// </summary>
        private void MasterPostMessage(object sender, OzThreadMessage thrMsg, bool priority = false)
        {
            try
            {
                // post message
                InnerPostMessage(thrMsg, priority);
                if (_messageAvailable == null) return;
                _messageAvailable.Set();
            }
            catch
            {
            }

        }

        private void InnerPostMessage(OzThreadMessage thrMsg, bool priority = false)
        {
            // In debug mode the message runs right here on the caller's thread and never enters a
            // queue.
            if (_Debug)
            {
                DebugPostMessage(thrMsg);
            }
            else
            {
                InnerPostMessageNormal(thrMsg, priority);
            }
        }
        private void InnerPostMessageNormal(OzThreadMessage thrMsg, bool priority = false)
        {
            // Checked before enqueuing, so the limit applies to the queue size without this
            // message.
            logTooLargeQueueSize();
            if (priority)
            {
                // After disposal the queues are null, so the message is dropped and the method
                // returns quietly.
                if (_messageQueue == null) return;
                // priority immediate message
                _messageQueue.Enqueue(thrMsg);
            }
            else
            {
                // standard message
                if (_postponedMessageQueue == null) return;
                _postponedMessageQueue.Enqueue(thrMsg);
            }
        }

        /// <summary> Post message if the queue contains given message </summary>
        public bool PostMessageIfNotInQueue(object sender, int messageId, object messageParam1 = null, object messageParam2 = null, bool postponed = false, string function = "")
        {
            // Checks both queues for a message with the same id and the same parameter references
            // (== on object compares references, so two separately boxed equal numbers count as
            // different). Returns false for a duplicate or a disposed module, and true otherwise,
            // even if an exception was swallowed. Unlike PostMessage, the default (postponed
            // false) queues into the high-priority queue, and it skips the debug path and the
            // queue-size check.
            if (_messageQueue == null)
                return false;

            try
            {
                // Holding the same lock that popMessageFromQueue uses keeps the worker from
                // dequeuing between the duplicate scan and the enqueue.
                lock (_messageQueue)
                {
                    foreach (OzThreadMessage item in _messageQueue)
                    {
                        if (item.MessageId == messageId && item.MessageParam1 == messageParam1 && item.MessageParam2 == messageParam2)
                            return false;
                    }

                    foreach (OzThreadMessage item in _postponedMessageQueue)
                    {
                        if (item.MessageId == messageId && item.MessageParam1 == messageParam1 && item.MessageParam2 == messageParam2)
                            return false;
                    }

                    OzThreadMessage thrMsg = new OzThreadMessage(sender.ToString(), messageId, messageParam1, messageParam2, function);

                    if (postponed)
                    {
                        _postponedMessageQueue.Enqueue(thrMsg);
                    }
                    else
                    {
                        // priority immediate message
                        _messageQueue.Enqueue(thrMsg);
                    }
                }
                _messageAvailable.Set();
            }
            catch
            {
            }
            return true;
        }

        /// <summary> add new job, Ozeki calls it in separate method </summary>
        public OzThreadMessage RunJobAsync(string source, System.Action action)
        {
            // The message object is created even when the module is stopping, but in that case it
            // is returned without being posted. The worker later hands the action to the thread
            // pool, so it runs off the worker thread.
            OzThreadMessage msg = new OzThreadMessage(Name, WM_RUNJOB_ASYNC, action, null);
            if (stopNow()) return msg;
            msg.SenderFunctionName = source;
            MasterPostMessage(this, msg);
            return msg;
        }

        /// <summary> add new job, Ozeki calls this function in this thread </summary>
        public OzThreadMessage RunJobSync(string source, System.Action action)
        {
            // The action runs on the worker thread itself, so a long action holds up every message
            // queued after it.
            OzThreadMessage msg = new OzThreadMessage(Name, WM_RUNJOB_SYNC, action, null);
            if (stopNow()) return msg;
            msg.SenderFunctionName = source;
            MasterPostMessage(this, msg);
            return msg;
        }

        /// <summary> add new job, Ozeki calls this function in this thread, skipping the normal priority queue left for multiple instance wf 'postMessageIfNotInQueue'</summary>
        public OzThreadMessage RunPriorityJobSync(string source, System.Action action)
        {
            // Same as RunJobSync but queued in the high-priority queue, so it runs before all
            // postponed messages.
            OzThreadMessage msg = new OzThreadMessage(Name, WM_RUNJOB_SYNC, action, null);
            if (stopNow()) return msg;
            msg.SenderFunctionName = source;
            MasterPostMessage(this, msg, true);
            return msg;
        }

        /// <summary> call RunJobSync unless already there is a job in the post queue that has the same source </summary>
        public OzThreadMessage RunJobSyncSingleTon(string source, System.Action action)
        {
            // Returns null when a matching job is already waiting; otherwise it posts and returns
            // the new message.
            if (isSourcePresentInQ(source)) return null;
            return RunJobSync(source, action);
        }
        /// <summary>
        /// Scans only the postponed queue, where RunJobSync posts, and matches a message only when
        /// its Source is exactly the thread name, "; " and the given source.
        /// </summary>
        private bool isSourcePresentInQ(string source)
        {
            string searched = ThreadName + "; " + source;
            IEnumerator<OzThreadMessage> iter = _postponedMessageQueue.GetEnumerator();
            while (iter.MoveNext())
            {
                if (iter.Current.Source == searched) return true;
            }
            return false;
        }

        private void processStartAsync(string sender, System.Action action)
        {
            // The action runs on the shared thread pool, so it can overlap later messages of this
            // module.
            OzThreadPool.Instance.Execute(sender, action);
        }

        /// <summary>
        /// An exception from the action propagates to executeMessage; a run longer than 3 s of
        /// wall-clock time is logged with its duration in seconds.
        /// </summary>
        private void processStartSync(string sender, System.Action action)
        {
            DateTime start = OzDateTime.Now;
            action.Invoke();
            if (start.AddSeconds(3) < OzDateTime.Now)
            {
                logSlowExection(sender + " " + (OzDateTime.Now - start).TotalSeconds.ToString() + " sec.");
            }
        }

        #endregion

        #region HeartBeatManagement

        /// <summary>
        /// Maps a post-message id (1000 and up) to its heartbeat entry; changes happen under a lock
        /// on the dictionary itself, and it is null after disposal.
        /// </summary>
        Dictionary<int, OzHeartBeatEntry> scheduledJobs;

        [OzA_List("Scheduled", Order = 20)]
        [OzA_Details_ControlTable("Scheduled", Section = "Messages", Order = 40)]
        public int scheduledCount 
        { get { return scheduledJobs.Count; } }

        public List<OzHeartBeatEntry> GetScheduledListCopy()
        {
            // Copying under the lock keeps a viewer from enumerating while a job is added or
            // removed.
            lock (scheduledJobs)
            {
                return scheduledJobs.Values.ToList();
            }
        }

        public OzHeartBeatEntry Schedule(string caller, System.Action action, DateTime endTime, bool singleton = false)
        {
            // A one-shot job: zero period, ending at endTime, named "caller/method" for display.
            OzHeartBeatEntry hbe = OzHeartBeat.Instance.Create(0, action, null, false, TimeSpan.Zero, 0, endTime, this, caller + "/" + action.Method.Name);
            return scheduleJob(hbe, singleton);
        }

        public OzHeartBeatEntry Schedule(string caller, System.Action action, TimeSpan period, bool singleton = false)
        {
            // A repeating job with the given period and no end time (DateTime.MaxValue).
            OzHeartBeatEntry hbe = OzHeartBeat.Instance.Create(0, action, null, false, period, 0, DateTime.MaxValue, this, caller + "/" + action.Method.Name);
            return scheduleJob(hbe, singleton);
        }


        private OzHeartBeatEntry scheduleJob(OzHeartBeatEntry hbe, bool singleton)
        {
            // After disposal nothing is scheduled and null is returned.
            if (scheduledJobs == null) return null;
            lock (scheduledJobs)
            {
                // With singleton, an existing entry with the same Function is returned instead of
                // adding a second one.
                if (alreadyScheduled(hbe, singleton, out OzHeartBeatEntry prev))
                {
                    return prev;
                }

                // The id is assigned before registration, because it is both the dictionary key
                // and the message id that leads back to this job in OnMessage.
                hbe.PostMessageId = getNextScheduledJobId();
                scheduledJobs.Add(hbe.PostMessageId, hbe);
                OzHeartBeat.Instance.Register(hbe);
            }
            return hbe;
        }

        private bool alreadyScheduled(OzHeartBeatEntry hbe, bool singleton, out OzHeartBeatEntry prev)
        {
            prev = null;
            if (!singleton) { return false; }
            foreach(KeyValuePair<int, OzHeartBeatEntry> kv in scheduledJobs)
            {
                if(kv.Value.Function == hbe.Function)
                {
                    prev = kv.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the smallest free id from 1000 upward; with keys {1000, 1002} it returns 1001,
        /// so ids freed by Unschedule are reused.
        /// </summary>
        private int getNextScheduledJobId()
        {
            int i = WM_SCHEDULE_JOBSTART;
            for (; scheduledJobs.ContainsKey(i); i++) ;
            return i;
        }

        public void Unschedule(OzHeartBeatEntry hbe)
        {
            // The heartbeat registration is removed even after disposal; only the local map step
            // is skipped when it is null.
            if (hbe == null) return;
            OzHeartBeat.Instance.Del(hbe);
            if (scheduledJobs == null) return;
            lock (scheduledJobs)
            {
                scheduledJobs.Remove(hbe.PostMessageId);
            }
        }

        /// <summary>
        /// Runs on the worker as the first of the three stop messages, so no scheduled job fires
        /// after the stop event.
        /// </summary>
        private void removeAllScheduledJobs()
        {
            lock (scheduledJobs)
            {
                foreach (KeyValuePair<int, OzHeartBeatEntry> kvp in scheduledJobs) 
                {
                    OzHeartBeat.Instance.Del(kvp.Value);
                }
                scheduledJobs.Clear();
            }
        }

        private void runScheduledJob_WhenPostMessageWithIdReceived(OzThreadMessage threadMessage)
        {
            // An id with no scheduled job is ignored, which is also what happens to unknown
            // application ids.
            if (!scheduledJobs.ContainsKey(threadMessage.MessageId))
                return;

            // The action comes from the registered entry and not from the message, and it is run
            // on the thread pool, not on the worker thread.
            Action action = scheduledJobs[threadMessage.MessageId].PostMessageParam1 as Action;
            processStartAsync(threadMessage.SenderFunctionName, action);
        }

        /// <summary> start thread </summary>
        public void Start(ThreadPriority priority = ThreadPriority.Normal)
        {
            // isStarted is an atomic test-and-set, so only the first caller creates a thread.
            // Background threads do not keep the process alive.
            if (isStarted()) return;
            thread = new Thread(new ThreadStart(DoExecute));
            thread.IsBackground = true;
            thread.Priority = priority;
            thread.Start();
        }

        private bool isStarted()
        {
            // Also clears _stopped. WM_STOP sets _started back to false, so after a stop a later
            // Start creates a new thread.
            lock (_startedLock)
            {
                if (_started)
                {
                    return true;
                }
                _started = true;
                _stopped = false;
            }
            return false;
        }

        public bool Running
        {
            get
            {
                // Reads true for a module that was never started, because only WM_STOP or Kill
                // sets _stopped.
                return (!_stopped);
            }
        }

        /// <summary> wait for thread change stopped flag </summary>
        public void WaitUntilStopped(int timeout = 0)
        {
            try
            {
                bool wres = false;
                // A timeout of 0 waits without limit. The thread reference is cleared only when
                // the wait succeeds; on a timeout it is kept so disposeThread can still check it.
                if (timeout == 0)
                {
                    wres = ModuleStopped.WaitOne();
                }
                else
                {
                    wres = ModuleStopped.WaitOne(timeout);
                }
                if (wres)
                {
                    thread = null;
                }
            }
            catch
            { }
        }

        /// <summary> requests thread to stop </summary>
        public void RequestStop()
        {
            // All three messages go to the postponed queue, behind postponed messages already
            // waiting, while high-priority messages still run first. The order matters: jobs are
            // dropped, then the stop event is raised, then WM_STOP ends the loop.
            if (IsDisposed) return;
            PostMessage(this, WM_REMOVESCHEDULEDJOBS);
            PostMessage(this, WM_STOPREQUESTED);
            PostMessage(this, WM_STOP);
        }

        /// <summary> stop thread </summary>
        public void StopAndWait(int timeout = 0)
        {
            // Returns at once if already stopped; otherwise it posts the stop messages and waits
            // while holding _startedLock, so a concurrent Start waits until the stop finishes.
            lock (_startedLock)
            {
                if (_stopped)
                {
                    return;
                }
                RequestStop();
                WaitUntilStopped(timeout);
            }
        }

        public bool IsStopped()
        {
            return _stopped;
        }
        #endregion

        #region IDisposable Members
        protected override void SafeDispose()
        {
            // The handler is removed first so a late boot-loader stop cannot touch the event after
            // it is disposed.
            BootLoader.OnStopRequested -= BootLoader_OnStopRequested;
            // The thread is stopped before the queues are torn down, because the loop reads both
            // queues and the event.
            disposeThread(DEFAULT_THREAD_TIMEOUT);
            disposeMessageHistory();
            disposeSlowMessageHistory();
            disposeScheduledJobs();
            disposeMessageQueue();
            disposePostponedMessageQueue();
            disposeManualResetEvent();
        }

        /// <summary>
        /// Waking the loop on a boot loader stop lets it re-check CyneTra.IsStopping instead of
        /// sleeping until the next message.
        /// </summary>
        private void BootLoader_OnStopRequested(object sender, EventArgs e)
        {
            // After disposal the event is null and the wake-up is skipped.
            if (_messageAvailable == null) return;
            _messageAvailable.Set();
        }

        #endregion

        private void disposeThread(int timeout = 500)
        {
            // Unregistering first removes the module from the manager even when no thread was ever
            // started.
            unregisterThread();
            if (thread == null) return;
            try
            {
                StopAndWait(timeout);
                // StopAndWait may already have cleared thread after a successful wait.
                if (thread == null) return;
                // Only a thread that is still alive with its loop still running after the timeout
                // is aborted; in every case the reference is then cleared.
                if (thread.IsAlive)
                if (_executeRunning)
                {
                    thread.Abort();
                }
                thread = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Can run twice (at loop exit and during disposal); the manager check avoids using an
        /// instance that has already been disposed, and exceptions are swallowed.
        /// </summary>
        private void unregisterThread()
        {
            try
            {
                if (!OzThreadModuleManager.IsInstanceDisposed())
                {
                    OzThreadModuleManager.Instance.unRegisterThread(this);
                }
            }
            catch
            {
            }
        }

        private void disposeScheduledJobs()
        {
            if (scheduledJobs == null) return;
            // Heartbeat registrations are not removed here; the worker's WM_REMOVESCHEDULEDJOBS is
            // what deletes them.
            scheduledJobs.Clear();
            scheduledJobs = null;
        }

        private void disposeMessageQueue()
        { 
            if (_messageQueue == null) return;
            // Pending messages are disposed without being run; setting the field to null then
            // makes stopNow true and drops later posts.
            foreach (OzThreadMessage item in _messageQueue) item.Dispose();
            _messageQueue.Clear();
            _messageQueue = null;
        }

        private void disposePostponedMessageQueue()
        {
            if (_postponedMessageQueue == null) return;
            // Same teardown for the postponed queue: pending messages are disposed unrun.
            foreach (OzThreadMessage item in _postponedMessageQueue) item.Dispose();
            _postponedMessageQueue.Clear();
            _postponedMessageQueue = null;
        }

        private void disposeManualResetEvent()
        {
            if (_messageAvailable == null) return;
                try
                {
                    // Setting the event before disposing it releases any thread still blocked in
                    // WaitOne, so it does not wait forever on a dead event.
                    _messageAvailable.Set();
                    _messageAvailable.Dispose();
                    _messageAvailable = null;
                }
                catch
                {
                }
        }
        #endregion
    }

}
