/*
 * Base class for a service entity that users connect to. It moves through Connecting, Connected,
 * Disconnecting and Disconnected. Each move is guarded against repeats, logged, and raised as an
 * event. Subclasses plug in PerformConnect and PerformDisconnect and extra setup through
 * PerformLoadedOrCreated. Each service also gets its own log source and log file, named from its
 * name. These are rebuilt when the item is loaded, created or updated, so a rename moves logging
 * to a new file.
 */
namespace Ozeki
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Serialization;

	[OzA_NiceTypeName("Service")]
	[OzA_Icon("directory_server.png")]
	[OzA_Description("A service allows users to connect to your system. It performs user authentication and allows the authenticated users to perform various tasks")]
	[DataContract(Name = "OzSrv", Namespace = "Ozeki")]
	public class OzSrv : OzManagedItemWithDetails, IOzConnectionManagement, IOzLogSource, IOzUpdateNotification, IOzTabpageProvider
	{
		/// <summary>
		/// This is written only through the ConnectionState setter, so every change also raises a
		/// property-changed notification.
		/// </summary>
		private OzConnectionState _connectionState;

		private OzLogConsumer LogConsumer;

		/// <summary>
		/// This remembers the last log file registered, so initLogFile can skip re-registering a
		/// consumer when an update leaves the file name unchanged.
		/// </summary>
		private string PreviousLogFileName;

		public OzSrv()
		{
		}

		[DataMember]
		[OzA_NiceTypeName("Name")]
		[OzA_ComboOption]
		[OzA_List("Service name", Order = 50)]
		[OzA_Details_ControlTable("Name", Section = "Connection", Order = -400)]
		[OzA_Form("Name", Label = "Service name", Order = -400, TabPage = "General", GroupBox = "Identification", Description = "Please provide a unique name for this service")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		[OzA_List("Service type", Order = 60)]
		[OzA_Details_ControlTable(Name = "Type", Section = "Connection", Order = -300)]
		public string ServiceTypeInfo
		{
			get
			{
				return base.EntityDescription.NiceTypeName;
			}
		}

		[OzA_List("Description", Type = typeof(OzGPC_Label), Order = 70)]
		public virtual string Description
		{
			get
			{
				return GetDescription();
			}
		}

		protected virtual string GetDescription()
		{
			return string.Empty;
		}

		public OzEnabledType Enabled { get; set; }

        [OzA_List("Enabled", Type = typeof(OzGPC_ConnectionConnect), Order = 80)]
        [OzA_Details_ControlTable("Enabled", Section = "Connection", Type = typeof(OzGPC_ConnectionConnect))]
        public virtual OzSrv EnableLink
        {
            get
            {
                // ConnectionMode is fixed to ManageableOzeki here, so the result is null only when
                // Enabled is Disabled. Otherwise the service itself is handed to the connect
                // control.
                if (ConnectionMode == OzConnectionMode.ManualOnly || Enabled == OzEnabledType.Disabled)
                {
                    return null;
                }
                return this;
            }
        }

        [OzA_Details_ControlTable("Startup", Type = typeof(OzGPC_Container), Section = "Connection", Order = -1, Popup = "Connect on startup. If this option is checked, this service will start automatically after reboot.")]
        public virtual OzGPC ConnectOnStartupIndication
        {
            // The indicator shows the ConnectOnStartup value as it is when the property is read.
            get { return this.ConnectionMode == OzConnectionMode.ManageableOzeki ? new OzGPC_CheckboxIndication(this.ConnectOnStartup) : null; }
        }

		/// <summary>
		/// The default is true, so new services start with the system. DataContractSerializer does
		/// not run field initializers, though, so a loaded item without this member gets false.
		/// </summary>
		private bool _connectOnStartup = true;

        [DataMember]
        [OzA_Form("ConnectOnStartup", Label = "", Order = 2, TabPage = "General", GroupBox = "Identification", Popup = "Enable this service when the system is started", After = "Enabled on startup")]
		public virtual bool ConnectOnStartup
		{
			get
			{
				return this._connectOnStartup;
			}
			set
			{
				this._connectOnStartup = value;
			}
		}


		public OzConnectionMode ConnectionMode
		{
            // This is not virtual and is constant, so every service counts as manageable by the
            // manager's startup, add, update and delete handling.
            get { return OzConnectionMode.ManageableOzeki; }
		}

		/// <summary>
		/// Sealed so every subclass gets the same order: Enabled and the log source are set up
		/// before the subclass's PerformLoadedOrCreated runs.
		/// </summary>
		protected override sealed void InitLoadedOrCreated(OzCreateAction createAction)
		{
			this.Enabled = OzEnabledType.Enabled;

			this.createLogSource();

			PerformLoadedOrCreated(createAction);
		}

		protected virtual void PerformLoadedOrCreated(OzCreateAction createAction)
		{
		}

		protected override bool HandleOnUpdated(OzUpdateEventType type)
		{
			// The log source is rebuilt on each update because the name it is built from may have
			// changed.
			this.createLogSource();

			return base.HandleOnUpdated(type);
		}

		public virtual OzConnectionState ConnectionState
		{
			get
			{
				return this._connectionState;
			}

			protected set
			{
				this._connectionState = value;
				this.CallOnPropertyChanged("ConnectionState");
			}
		}

		public string ConnectionStateInfo
		{
			get
			{
				return this.ConnectionState.GetString;
			}
		}

		public virtual OzDesiredConnectionState DesiredConnectionState { get; private set; }

		protected virtual void PerformConnect()
		{
		}

		protected virtual bool isConnectOnThread()
		{
			return true;
		}

		public void Connect()
		{
			// Calling Connect when already Connected does nothing. By default the steps run on a
			// background CPU job, so Connect usually returns before PerformConnect has run.
			if (this.ConnectionState == OzConnectionState.Connected)
			{
				return;
			}

			if (isConnectOnThread())
			{
				OzFeatureBackground.Instance.Run("OzSrv/Connect", OzJobClass.CPU_Async, ConnectSteps);
			}
			else
			{
				ConnectSteps();
			}
		}

		private void ConnectSteps()
		{
			this.DesiredConnectionState = OzDesiredConnectionState.Connected;
			// These steps only reach Connecting. This class never calls CallOnConnected itself, so
			// reaching Connected depends on subclass code.
			this.CallOnConnecting();

            PerformConnect();
		}

		public void ConnectManaged()
		{
			this.Connect();
		}

		public event EventHandler<OzConnEventArgs> OnConnected;
		public event EventHandler<OzConnEventArgs> OnConnecting;
		public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;

		protected virtual void CallOnConnected()
		{
			// The guard keeps a repeated call from logging twice or raising OnConnected twice.
			// Errors that Raise reports from handlers are logged, not rethrown here.
			if (this.ConnectionState == OzConnectionState.Connected)
			{
				return;
			}

			OzLogger.Log(this.M.LogSource, LogLevel.Normal, "Successfully started " + this.EntityDescription.NiceTypeName + " (" + this.Name + ")");
			this.ConnectionState = OzConnectionState.Connected;

			this.OnConnected.Raise(this, new OzConnEventArgs(this), (exp) =>
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Error, "Error while processing OnConnected event. " + exp.Message);
			});
		}

		protected virtual void CallOnConnecting()
		{
			if (this.ConnectionState == OzConnectionState.Connecting)
			{
				return;
			}

			OzLogger.Log(this.M.LogSource, LogLevel.Normal, "Starting " + this.EntityDescription.NiceTypeName + "(" + this.Name + ") ...");
			this.ConnectionState = OzConnectionState.Connecting;

			this.OnConnecting.Raise(this, new OzConnEventArgs(this), (exp) =>
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Error, "Error while processing OnConnecting event. " + exp.Message);
			});
		}

        protected virtual void PerformDisconnect()
        {
        }

        /// <summary>
        /// A call with no arguments binds to this overload rather than the one with an optional
        /// parameter, because C# prefers overloads that need no defaulted arguments.
        /// </summary>
        public void Disconnect()
		{
			this.Disconnect("");
		}

		public void Disconnect(string reason = "")
		{
			this.Disconnect(reason, true);
		}

		public void Disconnect(string reason, bool adjustDesiredState, bool useThread = true)
		{
			// Only Disconnected returns early. Any other state, Connecting included, runs the full
			// stop sequence on the caller's thread.
			if (this.ConnectionState == OzConnectionState.Disconnected)
			{
				return;
			}
			disconnectSteps(adjustDesiredState);
		}

		/// <summary>
		/// The order is always Disconnecting, then PerformDisconnect, then Disconnected, so a
		/// subclass releases its resources between the two events.
		/// </summary>
		private void disconnectSteps(bool adjustDesiredState)
		{
			// ConnectionLost passes false, so DesiredConnectionState stays Connected after Connect
			// set it. The state then reads as stopped without being asked to.
			if (adjustDesiredState)
			{
				this.DesiredConnectionState = OzDesiredConnectionState.Disconnected;
			}

			this.CallOnDisconnecting();

            PerformDisconnect();

            this.CallOnDisconnected();
		}

		public void DisconnectManaged()
		{
			this.Disconnect();
		}

		public void ConnectionLost(string errorMessage)
		{
			// A lost connection is logged as a warning, then goes through the same stop sequence
			// with its desired state left unchanged.
			OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Connection lost. " + errorMessage);
			this.Disconnect(errorMessage, false);
		}

		public event EventHandler<OzConnEventArgs> OnDisconnected;

		public event EventHandler<OzConnEventArgs> OnDisconnecting;

		protected virtual void CallOnDisconnected()
		{
			// This guard, like the one in CallOnDisconnecting, keeps each transition to one log
			// line and one event.
			if (this.ConnectionState == OzConnectionState.Disconnected)
			{
				return;
			}

			OzLogger.Log(this.M.LogSource, LogLevel.Normal, "Stopped " + this.EntityDescription.NiceTypeName + "(" + this.Name + ")");
			this.ConnectionState = OzConnectionState.Disconnected;

			OnDisconnected.Raise(this, new OzConnEventArgs(this), (exp) =>
				{
					OzLoggerAdvanced.LogException(this.M.LogSource, exp, "Error during stop event ");
				});
        }

		protected virtual void CallOnDisconnecting()
		{
			if (this.ConnectionState == OzConnectionState.Disconnecting)
			{
				return;
			}

			OzLogger.Log(this.M.LogSource, LogLevel.Normal, "Stopping " + this.EntityDescription.NiceTypeName + " (" + this.Name + ")...");
			this.ConnectionState = OzConnectionState.Disconnecting;

			OnDisconnecting.Raise(this, new OzConnEventArgs(this), (exp) =>
				{
					OzLoggerAdvanced.LogException(this.M.LogSource, exp, "Error while stopping ");
				});
		}

		public OzLogSource LogSource
		{
			get
			{
				return base.M.LogSource;
			}
		}

		protected virtual void createLogSource()
		{
			if (String.IsNullOrEmpty(Name))
			{
				// With no name, the source is called the type name plus the first eight ID
				// characters. For example, an ID of 0123456789 gives Service_01234567. An ID
				// shorter than eight characters makes Substring throw.
				base.M.LogSource = OzLogSource.Create(base.M.EntityDescription.NiceTypeName + "_" +
					this.ID.Substring(0, 8));
			}
			else
			{
				base.M.LogSource = OzLogSource.Create(Name);
			}

			this.initLogFile();
		}

		private void initLogFile()
		{
			string filename = this.createLogFileName();
			// A matching file name means the consumer from the last call still fits. A different
			// name registers a new file consumer and keeps this source out of the syslog.
			if (this.PreviousLogFileName == filename)
			{
				return;
			}

			this.PreviousLogFileName = filename;

			var logFileCfg = new OzLogConsumerFileConfig(filename);
			this.LogConsumer = new OzLogConsumerFile(logFileCfg);
			OzSystemLogger.RegisterLogConsumer(this.LogSource, this.LogConsumer);
			OzSystemLogger.ExcludeFromSyslog(this.LogSource);
		}

		private string createLogFileName()
		{
			string name;
			if (String.IsNullOrEmpty(Name))
			{
				name = this.ID.Substring(0, 8);
			}
			else
			{
				name = name = Name.ToFileName();
			}
			string type;
			type = this.EntityDescription.NiceTypeName.ToFileName();

			// For example, type Service and name Main give Servers/Service/Service_Main.txt, if
			// ToFileName leaves those words unchanged. Path.Combine uses the platform's separator.
			return Path.Combine("Servers", type, type + "_" + name + ".txt");
		}

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			var tabs_received = new List<OzProvidedTabPage>();

			if (this is not null)
			{
				var tab_events = OzGPC_EntityDetails.createTab_Events(this);
				if (tab_events is not null)
				{
					tabs_received.Add(tab_events);
				}
			}

			// Every viewer gets the Events tab. The Configure tab is added only for
			// administrators, and only when the concrete service implements IOzConfigProvider.
			if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID)
				&& this is IOzConfigProvider)
			{
				var tab_configure = OzGPC_EntityDetails.createTab_Configure(this as IOzConfigProvider);
				if (tab_configure is not null)
				{
					tabs_received.Add(tab_configure);
				}
			}

			return tabs_received;
		}

		public event EventHandler OnDisposed;

		protected virtual void CallOnDisposed()
		{
			this.OnDisposed.Raise(this);
		}

        /// <summary>
        /// Disposal only raises OnDisposed. It does not stop the service, so stopping must go
        /// through Disconnect.
        /// </summary>
        protected override void SafeDispose()
		{
			this.CallOnDisposed();
		}
	}
}
