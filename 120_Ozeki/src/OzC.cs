using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// A connection: anything messages can be sent to or received from (users, applications,
    /// network services, devices). It has a name@domain address, a configuration, powers (add-on
    /// features, messaging among them), a connection state with connect and disconnect events and
    /// its own message thread. The messaging power passes incoming tasks to In and reports what
    /// became of the sent ones through the Process* methods.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Connection")]
    [OzA_Icon("OzC_Net_TypeIcon.svg")]
    [DataContract(Name = "OzC", Namespace = "Ozeki")]
    public class OzC : OzManagedItemWithVisibleName, IOzPowerHost, IOzConnectionManagement, IOzLogSource, IOzUpdateNotification, IOzTabControlProvider, IOzTabpageProvider
    {
        public const string MSG_Config = "config";

        private string _domain;
        private OzConf_C _config;
        private OzPowerHost _powerHost;
        [NonSerialized] private OzLogSource _logSource;
        [NonSerialized] private OzThreadModule _messageThread;
        [NonSerialized] private OzConnectionState _connectionState;
        [NonSerialized] private OzDesiredConnectionState _desiredConnectionState;
        [NonSerialized] private string _connectionStateInfo;
        [NonSerialized] private bool _started;
        [NonSerialized] private List<Action> _whenStarted;
        [NonSerialized] private string _lastAction;
        [NonSerialized] private string _status;

        #region Name, domain

        [DataMember]
        public virtual string Domain
        {
            get { return _domain ?? (_domain = "localhost"); }
            set
            {
                _domain = value;
                CallOnPropertyChanged("Domain");
            }
        }

        /// <summary>
        /// "name@domain"; setting it sets both parts (a value without "@" keeps the domain).
        /// </summary>
        public virtual string NameAtDomain
        {
            get { return Name + "@" + Domain; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                int at = value.LastIndexOf('@');
                if (at < 0)
                {
                    Name = value;
                    return;
                }
                Name = value.Substring(0, at);
                Domain = value.Substring(at + 1);
            }
        }

        protected override void SetName(string name)
        {
            SetNameValue(name);
        }

        protected virtual void SetNameValue(string value)
        {
            base.SetName(value);
        }

        /// <summary>
        /// A connection without an ID set gets its name@domain address as ID.
        /// </summary>
        protected override string DoCreateNewID()
        {
            return NameAtDomain;
        }

        public OzLogSource LogSource
        {
            get
            {
                if (_logSource == null)
                {
                    _logSource = IsLoggingInitDisabled && M.LogSource != null ? M.LogSource : OzLogSource.Create(ID);
                    M.LogSource = _logSource;
                }
                return _logSource;
            }
        }

        /// <summary>
        /// Set on a connection that logs into the log source its owner gave it (M.LogSource)
        /// instead of one of its own.
        /// </summary>
        public bool IsLoggingInitDisabled { get; set; }

        /// <summary>
        /// Creates the connection's log source from its ID; with reinit an existing one is
        /// replaced, for a connection whose ID has changed.
        /// </summary>
        public void InitLogging(bool reinit)
        {
            if (_logSource != null && !reinit)
            {
                return;
            }
            _logSource = OzLogSource.Create(ID);
            M.LogSource = _logSource;
            // The powers took the connection's log source when they were given their owner.
            foreach (Type powerType in PowerHost.GetPowers())
                PowerHost.GetPower(powerType).M.LogSource = _logSource;
        }

        /// <summary>
        /// The connection's type and name for log lines, e.g. "Arduino mydevice".
        /// </summary>
        public string TypeWithName()
        {
            return OzA_NiceTypeName.GetName(GetType()) + " " + Name;
        }

        public string IconPath { get; set; }

        [NonSerialized] private OzGPC_TabControl _tabControl;

        /// <summary>
        /// The tab control of the details page shown for this connection (set by the page).
        /// </summary>
        public OzGPC_TabControl TabControl
        {
            get { return _tabControl; }
            set { _tabControl = value; }
        }

        #endregion

        #region Configuration

        [DataMember]
        [OzA_Form("Config", TabPage = "General")]
        public OzConf_C Config
        {
            get
            {
                if (_config == null)
                {
                    CreateDefaultConfig();
                    if (_config == null)
                    {
                        _config = new OzConf_C();
                    }
                }
                return _config;
            }
            set { _config = value; }
        }

        /// <summary>
        /// Creates the configuration of a new connection; subclasses set their own config type.
        /// </summary>
        protected virtual void CreateDefaultConfig()
        {
            Config = new OzConf_C();
        }

        public virtual OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.ConnectionOriented; }
        }

        public virtual OzMessagingModeType MessagingMode
        {
            get { return OzMessagingModeType.Mod_Execute_Normal; }
        }

        public virtual OzThreadingModel ThreadModel()
        {
            return OzThreadingModel.Independent;
        }

        public virtual OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Memory;
        }

        public virtual OzVisibility GetVisiblity()
        {
            return OzVisibility.Visible;
        }

        public virtual bool IsReadyForFriendship()
        {
            return false;
        }

        /// <summary>
        /// True for connections that can only send a message that names its recipient (SMS,
        /// e-mail ...).
        /// </summary>
        public virtual bool IsToAddressRequired()
        {
            return false;
        }

        /// <summary>
        /// Which default routes the gateway apps create for this connection.
        /// </summary>
        public virtual OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.Enabled;
        }

        /// <summary>
        /// When set, the connection logs the data it exchanges with the other side.
        /// </summary>
        [DataMember]
        public virtual bool CanLogCommunication { get; set; }

        /// <summary>
        /// The folder of the connection's own files (under the program's data folder, named by the
        /// connection ID); created when first asked for.
        /// </summary>
        public string DataDir
        {
            get
            {
                string dir = System.IO.Path.Combine(ZenbeNex.DataDir, "Connections", ID);
                ZenbeNex.CreateDirIfNe(dir);
                return dir;
            }
        }

        protected virtual bool IsLogToFile()
        {
            return false;
        }

        protected virtual bool IsResetLogWhenCreated()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Names of the connection's properties as OnPropertyChanged reports them. On: the
        /// connection went on-line or off-line (its connection state).
        /// </summary>
        public static class EPropertyNames
        {
            public const string On = nameof(ConnectionState);
        }

        #region Powers

        [DataMember]
        public OzPowerHost PowerHost
        {
            get
            {
                if (_powerHost == null)
                {
                    _powerHost = new OzPowerHost(this);
                }
                _powerHost.Owner = this;
                return _powerHost;
            }
            set { _powerHost = value; }
        }

        public OzPower CreatePower(Type powerType)
        {
            return PowerHost.CreatePower(powerType);
        }

        /// <summary>
        /// Whether the connection takes the power: its power host creates none it refuses.
        /// </summary>
        public virtual bool CanCreatePower(Type t)
        {
            return true;
        }

        /// <summary>
        /// Lets a connection release what its powers hold (event subscriptions) when it is
        /// disposed.
        /// </summary>
        public virtual void DisposePowers()
        {
        }

        /// <summary>
        /// Creates the powers every connection has: busy flags, and messaging unless the
        /// connection does not take part in messaging.
        /// </summary>
        protected virtual void CreatePowers()
        {
            CreatePower(typeof(OzPowerBusy));
            if (MessagingMode != OzMessagingModeType.NonMessaging)
            {
                CreatePower(typeof(OzPowerMessaging));
            }
        }

        /// <summary>
        /// The powers registered for the connection's type in Dependency mode come first, then the
        /// connection's own powers, then the Forced ones and, for a new connection, the Default ones.
        /// </summary>
        public void InitPowers()
        {
            PowerHost.CreateRegisteredPowers(CreateAction, true);
            CreatePowers();
            PowerHost.CreateRegisteredPowers(CreateAction, false);
        }

        public void InitAndStartPowers()
        {
            InitPowers();
            foreach (Type t in PowerHost.GetPowers())
            {
                OzPower p = PowerHost.GetPower(t);
                if (p != null)
                {
                    p.DoStart();
                }
            }
        }

        /// <summary>
        /// The messaging power, null for connections that do not take part in messaging.
        /// </summary>
        public OzPowerMessaging Msg
        {
            get { return PowerHost.GetPower<OzPowerMessaging>(); }
        }

        public OzPowerBusy Busy
        {
            get { return PowerHost.GetPower<OzPowerBusy>() ?? PowerHost.CreatePower<OzPowerBusy>(); }
        }

        #endregion

        #region Life cycle

        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            CreateAction = createAction;
            PerformInitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Runs when the connection is created or loaded.
        /// </summary>
        protected virtual void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
        }

        public OzThreadModule MessageThread
        {
            get { return _messageThread; }
        }

        public bool IsStarted()
        {
            return _started;
        }

        /// <summary>
        /// Starts the message thread (unless the threading model is Disabled) and the powers, then
        /// runs StartImplementation and the actions waiting for the start.
        /// </summary>
        public void Start()
        {
            List<Action> waiting;
            lock (ItemAccessLock)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                if (_messageThread == null && ThreadModel() != OzThreadingModel.Disabled)
                {
                    _messageThread = new OzThreadModule(ID);
                    _messageThread.Start(ThreadPriority.Normal);
                }
                waiting = _whenStarted;
                _whenStarted = null;
            }

            try
            {
                InitAndStartPowers();
                if (Msg != null)
                {
                    Msg.StartMessaging();
                }
                StartImplementation();
                UpdateInitialConnectionState();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not start connection " + ID + ". " + ex.Message);
            }

            if (waiting != null)
            {
                foreach (Action a in waiting)
                {
                    a();
                }
            }
        }

        public void Stop()
        {
            lock (ItemAccessLock)
            {
                if (!_started)
                {
                    return;
                }
                _started = false;
            }

            try
            {
                if (ConnectionState == OzConnectionState.Connected || DesiredConnectionState == OzDesiredConnectionState.Connected)
                {
                    Disconnect("Stopped");
                }
                StopImplementation();
                if (Msg != null)
                {
                    Msg.StopMessaging();
                }
                foreach (Type t in PowerHost.GetPowers())
                {
                    OzPower p = PowerHost.GetPower(t);
                    if (p != null)
                    {
                        p.DoStop();
                    }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not stop connection " + ID + ". " + ex.Message);
            }

            OzThreadModule thread = _messageThread;
            _messageThread = null;
            if (thread != null)
            {
                thread.RequestStop();
            }
        }

        /// <summary>
        /// Runs the action now when the connection is started, otherwise right after it starts.
        /// </summary>
        public void ExecuteWhenStarted(Action action)
        {
            lock (ItemAccessLock)
            {
                if (!_started)
                {
                    if (_whenStarted == null)
                    {
                        _whenStarted = new List<Action>();
                    }
                    _whenStarted.Add(action);
                    return;
                }
            }
            action();
        }

        protected virtual void StartImplementation()
        {
        }

        protected virtual void StopImplementation()
        {
        }

        /// <summary>
        /// Runs the job on the connection's message thread and waits for it; without a thread it
        /// runs on the caller's.
        /// </summary>
        public void RunOnMainThreadSync(string source, Action action)
        {
            OzThreadModule thread = _messageThread;
            if (thread == null)
            {
                action();
                return;
            }
            thread.RunJobSync(source, action);
        }

        /// <summary>
        /// Queues the job on the connection's message thread and returns at once; without a
        /// thread it runs on the caller's.
        /// </summary>
        public void RunOnMainThreadAsync(string source, Action action)
        {
            OzThreadModule thread = _messageThread;
            if (thread == null)
            {
                action();
                return;
            }
            thread.RunJobAsync(source, action);
        }

        /// <summary>
        /// Runs the reporting job (submit and delivery results) on the message thread.
        /// </summary>
        public void RunOnReportThreadSync(string source, Action action)
        {
            RunOnMainThreadSync(source, action);
        }

        /// <summary>
        /// Runs when the connection is removed for good (not when the program stops): the powers
        /// get ready for the uninstall, then PerformUninstall runs.
        /// </summary>
        public void PrepareForUninstall()
        {
            PowerHost.GetPowers_PrepareForUninstall();
            PerformUninstall();
        }

        protected virtual void PerformUninstall()
        {
        }

        protected override void SafeDispose()
        {
            Stop();
            DisposePowers();
            OnDisposed?.Invoke(this, EventArgs.Empty);
            base.SafeDispose();
        }

        #endregion

        #region Connection state

        public event EventHandler<OzConnEventArgs> OnConnecting;
        public event EventHandler<OzConnEventArgs> OnConnected;
        public event EventHandler<OzConnEventArgs> OnDisconnecting;
        public event EventHandler<OzConnEventArgs> OnDisconnected;
        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;
        public event EventHandler OnDisposed;

        [DataMember]
        public OzEnabledType Enabled { get; set; }

        public OzDesiredConnectionState DesiredConnectionState
        {
            get { return _desiredConnectionState; }
        }

        public OzConnectionState ConnectionState
        {
            get { return _connectionState; }
        }

        /// <summary>
        /// Sets the state without running the connect or disconnect steps (e.g. a device loaded
        /// from storage starts as disconnected).
        /// </summary>
        protected void SetConnectionState(OzConnectionState connectionState)
        {
            _connectionState = connectionState;
        }

        public string ConnectionStateInfo
        {
            get { return _connectionStateInfo ?? _connectionState.ToString(); }
            set
            {
                string previous = _connectionStateInfo;
                _connectionStateInfo = value;
                OnStatusTextChanged?.Invoke(this, new OzConnStateTextArgs(value, previous));
            }
        }

        /// <summary>
        /// The state a connection is in right after start: connected for connections that need
        /// no connecting, disconnected otherwise.
        /// </summary>
        protected virtual OzConnectionState InitConnectionState()
        {
            return ConnectionMode == OzConnectionMode.ConnectionLess ? OzConnectionState.Connected : OzConnectionState.Disconnected;
        }

        public void UpdateInitialConnectionState()
        {
            if (!_started || _connectionState == OzConnectionState.Connected)
            {
                return;
            }
            OzConnectionState initial = InitConnectionState();
            if (initial == OzConnectionState.Connected)
            {
                CallOnConnected();
            }
            else
            {
                _connectionState = initial;
            }
        }

        /// <summary>
        /// Runs the connect steps: the state goes to Connecting, the powers get ready, OnConnecting
        /// is raised and PerformConnect runs. A connection that is connected at once reaches
        /// Connected inside PerformConnect; one that binds later stays Connecting until it calls
        /// CallOnConnected (or CallOnDisconnected when the attempt fails).
        /// </summary>
        public void Connect()
        {
            _desiredConnectionState = OzDesiredConnectionState.Connected;
            if (_connectionState == OzConnectionState.Connected || _connectionState == OzConnectionState.Connecting)
            {
                return;
            }
            if (!_started)
            {
                Start();
                if (_connectionState == OzConnectionState.Connected)
                {
                    return;
                }
            }
            _connectionState = OzConnectionState.Connecting;
            ConnectionStateInfo = "Connecting";
            foreach (OzPower p in getPowers())
            {
                p.GetReadyForConnect();
            }
            OnConnecting?.Invoke(this, new OzConnEventArgs(this));
            try
            {
                PerformConnect();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not connect " + ID + ". " + ex.Message);
                callOnDisconnected(ex.Message);
            }
        }

        /// <summary>
        /// Opens the connection. By default the connection is connected at once; a connection that
        /// binds later overrides it, starts its work and calls CallOnConnected when it is done.
        /// </summary>
        protected virtual void PerformConnect()
        {
            CallOnConnected();
        }

        /// <summary>
        /// Closes the connection. By default the connection is disconnected at once; after it
        /// returns the connection is disconnected in any case.
        /// </summary>
        protected virtual void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        /// <summary>
        /// Reports that the connection is up: the state becomes Connected, OnConnected is raised,
        /// messaging starts and the connection manager is told. Does nothing when already
        /// connected.
        /// </summary>
        public void CallOnConnected()
        {
            if (_connectionState == OzConnectionState.Connected)
            {
                return;
            }
            BeforeCallOnConnected();
            setConnected();
            AfterCallOnConnected();
        }

        /// <summary>
        /// Reports that the connection is down (closed, lost or the connect attempt failed). Does
        /// nothing when already disconnected.
        /// </summary>
        public void CallOnDisconnected()
        {
            callOnDisconnected("");
        }

        protected virtual void BeforeCallOnConnected()
        {
        }

        protected virtual void AfterCallOnConnected()
        {
        }

        protected virtual void BeforeCallOnDisconnected()
        {
        }

        private void setConnected()
        {
            _connectionState = OzConnectionState.Connected;
            ConnectionStateInfo = "Connected";
            OnConnected?.Invoke(this, new OzConnEventArgs(this));
            if (Msg != null)
            {
                Msg.MessagingConnectionUp();
            }
            OzConnectionManager.Instance.CallOnConnectionConnected(this);
        }

        public void Disconnect(string reason = "")
        {
            // A connection down whose connect is still being retried (its keep-alive layer, its
            // link) releases that work too.
            bool retrying = _connectionState == OzConnectionState.Disconnected && _desiredConnectionState == OzDesiredConnectionState.Connected;
            _desiredConnectionState = OzDesiredConnectionState.Disconnected;
            foreach (OzPower p in getPowers())
            {
                p.GetReadyForDisConnect();
            }
            if (retrying)
            {
                PerformDisconnect();
            }
            setDisconnected(reason);
        }

        /// <summary>
        /// Disconnects while the wish to be connected stays, so the connection comes back on the
        /// next start.
        /// </summary>
        public void DisconnectManaged()
        {
            setDisconnected("");
        }

        public void ConnectionLost(string reason = "")
        {
            setDisconnected(reason);
        }

        /// <summary>
        /// Disconnecting, then PerformDisconnect, then Disconnected, so the connection releases
        /// its resources between the two events.
        /// </summary>
        private void setDisconnected(string reason)
        {
            if (_connectionState == OzConnectionState.Disconnected)
            {
                return;
            }
            _connectionState = OzConnectionState.Disconnecting;
            OnDisconnecting?.Invoke(this, new OzConnEventArgs(this, reason));
            try
            {
                PerformDisconnect();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not disconnect " + ID + ". " + ex.Message);
            }
            callOnDisconnected(reason);
        }

        private void callOnDisconnected(string reason)
        {
            if (_connectionState == OzConnectionState.Disconnected)
            {
                return;
            }
            BeforeCallOnDisconnected();
            _connectionState = OzConnectionState.Disconnected;
            ConnectionStateInfo = string.IsNullOrEmpty(reason) ? "Disconnected" : "Disconnected. " + reason;
            if (Msg != null)
            {
                Msg.MessagingConnectionDown();
            }
            OnDisconnected?.Invoke(this, new OzConnEventArgs(this, reason));
            OzConnectionManager.Instance.CallOnConnectionDisconnected(this);
        }

        private List<OzPower> getPowers()
        {
            List<OzPower> powers = new List<OzPower>();
            foreach (Type t in PowerHost.GetPowers())
            {
                OzPower p = PowerHost.GetPower(t);
                if (p != null)
                {
                    powers.Add(p);
                }
            }
            return powers;
        }

        #endregion

        #region Status shown on the GUI

        public string LastAction
        {
            get { return _lastAction ?? ""; }
            set
            {
                _lastAction = value;
                CallOnPropertyChanged("LastAction");
            }
        }

        public OzGPC_Label LastActionLabel
        {
            get { return new OzGPC_Label(LastAction); }
        }

        public void SetStatus(string status)
        {
            _status = status;
            LastAction = status;
        }

        public void ClearStatus(string status)
        {
            if (_status == status)
            {
                _status = null;
                LastAction = "";
            }
        }

        /// <summary>
        /// True while the connection's own work (not the messaging engine) keeps it busy.
        /// </summary>
        public virtual bool IsImplementationBusy()
        {
            return false;
        }

        public virtual OzGPC ConnectLink
        {
            get { return new OzGPC_Label(ConnectionStateInfo); }
        }

        public virtual OzGPC GetStatusIndicatorLed()
        {
            return new OzGPC_Null();
        }

        protected virtual string GetShortDesc()
        {
            return ConnectionStateInfo;
        }

        public OzGPC GetShortDescGPC()
        {
            return new OzGPC_Label(GetShortDesc());
        }

        public virtual List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            List<OzControlTableItem> items = new List<OzControlTableItem>();
            foreach (Type t in PowerHost.GetPowers())
            {
                OzPower p = PowerHost.GetPower(t);
                if (p != null)
                {
                    items.AddRange(p.GetControlTableItems(r));
                }
            }
            return items;
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return PowerHost.GetPowerTabs(r);
        }

        /// <summary>
        /// The connection's details view (its form and tabs), which Page_ConnectionDetails shows.
        /// </summary>
        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_EntityDetails(r, this);
        }

        #endregion

        #region Update notification

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if (type == OzUpdateEventType.Updated)
            {
                ConfigUpdated(Config);
            }
            HandleUpdated2(type);
            return true;
        }

        protected virtual void HandleUpdated2(OzUpdateEventType type)
        {
        }

        /// <summary>
        /// Called when the connection's settings were edited, so that it can apply them.
        /// </summary>
        protected virtual void ConfigUpdated(OzConf_C conf)
        {
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Messages the messaging power takes from the outbox at once: 50 unless the connection
        /// sets its own. A loaded connection runs no field initializer, so 0 stands for unset.
        /// </summary>
        public virtual int BatchSize
        {
            get { return _batchSize > 0 ? _batchSize : 50; }
            set { _batchSize = value; }
        }

        private int _batchSize;

        public virtual int SubmitTimeoutInSec()
        {
            return 60;
        }

        public virtual OzCleanupModeType MessagingCleanupMode()
        {
            return OzCleanupModeType.CleanupAfter;
        }

        public virtual bool logDeliveryEvents()
        {
            return true;
        }

        /// <summary>
        /// True for connections whose submit is confirmed later with progress reports.
        /// </summary>
        public virtual bool IsDelayedSubmitConnectionWithProgressUpdates()
        {
            return false;
        }

        public virtual bool IsNotSentMessageStorageRequested()
        {
            return true;
        }

        public virtual bool IsSubmitReportRequested()
        {
            return true;
        }

        /// <summary>
        /// A short text of the connection's settings (e.g. the host and port it connects to);
        /// empty by default.
        /// </summary>
        public virtual string ConfigDescription
        {
            get { return ""; }
        }

        /// <summary>
        /// The text put before the submit references of this connection's messages; none by default.
        /// </summary>
        public virtual string SubmitReferencePrefix()
        {
            return "";
        }

        /// <summary>
        /// The test form of the connection (IOzTestFormProvider); none by default.
        /// </summary>
        public virtual OzGPC GetTestGPC()
        {
            return null;
        }

        /// <summary>
        /// The help of the connection (IOzHelpProvider); none by default.
        /// </summary>
        public virtual OzGPC GetHelpGPC()
        {
            return null;
        }

        public virtual OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.None;
        }

        /// <summary>
        /// A message task has arrived for this connection. By default system messages are handled
        /// and other messages are kept in the In queue; either way the submit is accepted
        /// (Accepted). Ignored makes the engine reject the submit; Rejected, Pending or Decision
        /// mean the connection reports the result itself later.
        /// </summary>
        public virtual OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task == null || task.Message == null)
            {
                return OzProcResult.Ignored;
            }
            if (OzMH_SystemMessages.In(this, task.Message.Text, task.Message) == OzProcResult.Processed)
            {
                return OzProcResult.Accepted;
            }
            if (Msg != null && Msg.Qm != null)
            {
                Msg.Qm.In.Add(task);
            }
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// The receiver accepted a message this connection sent.
        /// </summary>
        public virtual void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
        }

        public virtual void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
        }

        public virtual void ProcessSubmitProgress(OzMessageDeliveryTask task)
        {
        }

        public virtual void ProcessDelivered(OzMessageDeliveryTask task)
        {
        }

        public virtual void ProcessUndelivered(OzMessageDeliveryTask task)
        {
        }

        public virtual void ProcessDeliveryReport_Success(OzDeliveryReport report)
        {
        }

        public virtual void ProcessDeliveryReport_Failed(OzDeliveryReport report)
        {
        }

        /// <summary>
        /// Removes the stored messages that are past their keeping time.
        /// </summary>
        public virtual void PerformCleanup()
        {
            if (Msg != null)
            {
                Msg.Cleanup();
            }
        }

        #endregion

        public override string ToString()
        {
            return NameAtDomain;
        }
    }
}
