/*
 * Configuration and runtime for connections that poll periodically: OzC_Poll builds an
 * OzPollingEngine from its polling configuration at init, and each engine tick is relayed to the
 * overridable PollSend. The engine listens to the connection's connect and disconnect events. On
 * connect it polls once and schedules repeated polls on the connection's message thread every
 * PollingInterval seconds; on disconnect it unschedules them. A tick polls only while the
 * connection is usable and connected and the outbox holds at most 10000 tasks, and a lock with an
 * in-progress flag keeps ticks from overlapping.
 */
using System;
using OzTools;
using System.Runtime.Serialization;

namespace Ozeki
{
    #region config
    
    [Serializable]
    [DataContract(Name = "OzConf_C_Polling", Namespace = "Ozeki")]
    public class OzConf_C_Polling : OzConf_C_Chat
    {


        #region polling engine
		/// <summary>
		/// Created with defaults in the constructor and handed to OzPollingEngine by OzC_Poll.
		/// </summary>
		[DataMember()]
        [OzA_Form("PollingEngine")]
        public OzConf_PollingEngine PollingEngine { get; set; }

		#endregion

		#region startup 
		/// <summary>
		/// Overridden only to attach the form layout: a checkbox in the Startup group of the
		/// Advanced tab.
		/// </summary>
		[DataMember()]
		[OzA_Form("ConnectOnStartup",
					Type = typeof(OzGPC_CheckBox),
					Order = 500,
					Label = "",
					After = "Connect on startup",
					Popup = "If you enable this checkbox this connection will go into connected state automatically, when the system is started.",
					Description = "You can configure a default connection state for startup.",
					GroupBox = "Startup",
					TabPage = "Advanced",
					GroupBoxHidden = true,
					LabelPosition = OzA.LabelPosition.Before_top_left)]
		public override bool ConnectOnStartup { get; set; }
		#endregion


		public OzConf_C_Polling()
            : base()
        {

            #region polling engine
            this.PollingEngine = new OzConf_PollingEngine();
			#endregion
		}
	}

	/// <summary>
	/// Polling configuration that adds AdvancedSender settings, shown on the Advanced tab.
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzConf_C_PollingWithSender", Namespace = "Ozeki")]
	public class OzConf_C_PollingWithSender : OzConf_C_Polling
	{ 
		#region sender
		[DataMember()]
		[OzA_Form("AdvancedSender", TabPage = "Advanced")]
		public OzConf_FromAddressFromEngine AdvancedSender { get; set; }

		#endregion

		public OzConf_C_PollingWithSender()
			: base()
		{

			#region sender
			this.AdvancedSender = new OzConf_FromAddressFromEngine();
			#endregion
		}
	}
	#endregion

	#region polling connection

	[Serializable]
	[OzA_NiceTypeName("Polling application")]
    [DataContract(Name ="OzC_Poll", Namespace="Ozeki")]
    public class OzC_Poll : OzC_Chat
    {
        #region fields
        private OzPollingEngine pollingEngine;

        #endregion
        /// <summary>
        /// Returns null when Config is not an OzConf_C_Polling; setupPollingEngine reads
        /// PollingEngine from it, so polling connections need that config type.
        /// </summary>
        public OzConf_C_Polling ConfigOfPolling 
        {
            get
            {
                return Config as OzConf_C_Polling;
            }       
        }

        #region abstract overrides

        /// <summary>
        /// Client-initiated mode makes the engine poll only while ConnectionState is Connected.
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.InnitiatedByClient; }
        }


        #endregion

        #region lifecycle

        /// <summary>
        /// Sealed, so the engine is always set up before the subclass hook
        /// PerformInitLoadedOrCreated3 runs.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            setupPollingEngine();
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        #endregion

        #region lifecycle end

        override protected void SafeDispose()
        {
            disposePollingEngine();
            base.SafeDispose();
        }

        #endregion

        #region polling
        /// <summary>
        /// Only OnPoll is wired here; the engine subscribes to this connection's connect and
        /// disconnect events in its own constructor.
        /// </summary>
        private void setupPollingEngine()
        {
            pollingEngine = new OzPollingEngine(this, ConfigOfPolling.PollingEngine);
            pollingEngine.OnPoll += PollingEngine_OnPoll;
        }




        /// <summary>
        /// Unsubscribing first means a later OnPoll from the engine no longer reaches PollSend; a
        /// null engine makes repeated calls do nothing.
        /// </summary>
        private void disposePollingEngine()
        {
            if (pollingEngine == null)
            {
                return;
            }

            pollingEngine.OnPoll -= PollingEngine_OnPoll;
            pollingEngine.Dispose();
            pollingEngine = null;
        }

        private void PollingEngine_OnPoll(object sender, EventArgs e)
        {
            PollSend();
        }

        /// <summary>
        /// Override to perform the actual poll; the engine drives it from the connection's message
        /// thread, and the base does nothing.
        /// </summary>
        protected virtual void PollSend()
        {

        }
        #endregion

    }
    #endregion

    #region polling engine




    [Serializable]
    [DataContract(Name = "OzConf_PollingEngine", Namespace = "Ozeki")]
	public class OzConf_PollingEngine
	{
		/// <summary>
		/// Seconds between scheduled polls; the default of 5 gives one poll every five seconds
		/// after the immediate poll on connect.
		/// </summary>
		[DataMember()]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_NiceTypeName("Poll interval")]
		[OzA_Form("Poll interval",
			Label = "Poll interval",
			Order = 490,
			TabPage = "Advanced",
			GroupBox = "Polling",
			Description = "Polling means periodic requests are issued to check for new outgoing messages. Please specify the polling interval",
			After = "seconds",
			Popup = "An ideal polling intervall is between 2 and 10 seconds.")]
		[OzA_List("Polling interval")]
		public int PollingInterval { get; set; }


		#region logging
		[DataMember()]
		[OzA_Form("UsePollingLog",
			Order = 350,
			TabPage = "Advanced",
			GroupBox = "Log level",
			After = "Write log events on every poll",
			Description = "This connection issues periodic requests to find outgoing messages. You can log these requests.",
			Label = "",
			LabelPosition = OzA.LabelPosition.Before_top_left)]
		public bool UsePollingLog { get; set; }
		#endregion


		public OzConf_PollingEngine()
            : base()
        {

            #region polling
            this.PollingInterval = 5;
            #endregion

            #region logging
            this.UsePollingLog = false;
            #endregion

        }
    }

    [Serializable]
	[OzA_NiceTypeName("Polling engine")]
    [DataContract(Name = "OzPollingEngine", Namespace = "Ozeki")]
    public class OzPollingEngine : IDisposable
    {
        #region fields
        /// <summary>
        /// Held for the whole of PollSend, so two ticks never run it at the same time.
        /// </summary>
        private object _pollLock;
        private OzConf_PollingEngine ConfigOfPolling;
        private OzC C;

        private OzHeartBeatEntry pollingHeartBeat;
        private bool pollingInProgress;
        /// <summary>
        /// Remembers that the outbox-full warning was logged, so the warning and the later recovery
        /// message are each written once per full period.
        /// </summary>
        private bool QueueFullWarningSent; 
        #endregion


        #region CONSTRUCTORS
        /// <summary>
        /// Subscribes at construction, so polling follows connect and disconnect from then on;
        /// Dispose removes these handlers.
        /// </summary>
        public OzPollingEngine(OzC c, OzConf_PollingEngine configOfPolling)
        {
            C = c;
            C.OnConnected += new EventHandler<OzConnEventArgs>(C_OnConnected);
			C.OnDisconnected += new EventHandler<OzConnEventArgs>(C_OnDisconnected);

			ConfigOfPolling = configOfPolling;
            _pollLock = new object();
        }

        #endregion


        /// <summary>
        /// Removing newly created delegates works because delegates compare equal by target and
        /// method.
        /// </summary>
        public void Dispose()
        {
			C.OnConnected -= new EventHandler<OzConnEventArgs>(C_OnConnected);
			C.OnDisconnected -= new EventHandler<OzConnEventArgs>(C_OnDisconnected);
        }

        
		private void C_OnConnected(object sender, OzConnEventArgs e)
		{
            PerformConnect();
        }

        private void C_OnDisconnected(object sender, OzConnEventArgs e)
		{
            PerformDisconnect();
        }

        /// <summary>
        /// Clears the in-progress flag, runs one poll at once and then schedules the recurring
        /// poll; without a message thread nothing is scheduled. The heartbeat entry is kept so
        /// PerformDisconnect can unschedule it.
        /// </summary>
        private void PerformConnect()
        {
            pollingInProgress = false;

            if (C.MessageThread == null)
            {
                return;
            }

            C.MessageThread.RunJobSync("OzPollingEngine/PerformConnect/1", doPollSend);
            pollingHeartBeat = C.MessageThread.Schedule("OzPollingEngine/PerformConnect/2", doPollSend, TimeSpan.FromSeconds(ConfigOfPolling.PollingInterval), false);
			
        }

        private void PerformDisconnect()
        {
            if (C.MessageThread == null)
            {
                return;
            }

            C.MessageThread.Unschedule(pollingHeartBeat);
          

        }
        
		/// <summary>
		/// The flag is checked again under the lock, so only one PollSend runs at a time. The
		/// finally clears the flag even if a handler throws, and the outer catch logs any exception
		/// so it does not escape the scheduled job.
		/// </summary>
		private void doPollSend()
		{
            try
            {
                if (!isPollingPossible())
                {
                    return;
                }

                lock (_pollLock)
                {
                    if (pollingInProgress)
                    {
                        return;
                    }

                    pollingInProgress = true;
                    try
                    {
                        PollSend();
                    }
                    finally
                    {
                        pollingInProgress = false;
                    }
                }
            }
            catch (Exception exc)
            {
				OzLogger.Log(C.LogSource, LogLevel.Error, "Error during polling. " + exc.Message);
			}
		}

        /// <summary>
        /// Checks in order: no poll running, connection present and not disposed, messaging and
        /// queue manager present, outbox not full, and for client-initiated connections a Connected
        /// state. The null checks come first because later checks read C.Msg.Qm.
        /// </summary>
        private bool isPollingPossible()
        {
            if (pollingInProgress)
            {
                return false;
            }

            if (C == null)
            {
                return false;
            }

            if (C.IsDisposed)
            {
                return false;
            }

            if (C.Msg == null)
            {
                return false;
            }

            if (C.Msg.Qm == null)
            {
                return false;
            }

            if (QueuFull())
            {
                return false;
            }

            if (C.ConnectionMode == OzConnectionMode.InnitiatedByClient && C.ConnectionState != OzConnectionState.Connected)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Suspends polling while the outbox holds more than 10000 tasks. For example, counts of
        /// 10001 and then 10002 return true and log the warning once; a later call at 9000 logs the
        /// recovery, clears the flag and returns false. Exactly 10000 does not suspend.
        /// </summary>
        private bool QueuFull()
        {
            if (C.Msg.Qm == null)
            {
                return false;
            }

            if (C.Msg.Qm.Out.Count > 10000)
            {
                if (!QueueFullWarningSent)
                {
                    QueueFullWarningSent = true;
                    OzLogger.Log(C.LogSource, LogLevel.Warning, "Polling temporarily suspended, because " +
                                                      "the outbox is full. The outbox size limit is " + 10000.ToString());
                }
                return true;
            }

            if (QueueFullWarningSent)
            {
                OzLogger.Log(C.LogSource, LogLevel.Warning, "Polling reestablished, because " +
                                                  "the outbox size is now below " + 10000.ToString());
            }

            QueueFullWarningSent = false;
            return false;
        }

        #region client logic


		public event EventHandler OnPoll;


		/// <summary>
		/// Raises OnPoll with empty event args; with no subscriber the tick does nothing.
		/// </summary>
		protected virtual void PollSend()
		{
            if (OnPoll != null)
            {
                OnPoll(this, new EventArgs());
            }
		}

		#endregion
	}
    #endregion

}
