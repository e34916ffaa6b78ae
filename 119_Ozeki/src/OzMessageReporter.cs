using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// SMS Reporter
    /// </summary>
    /// <seealso cref="Ozeki.OzMessageDeliveryEngineWatcher" />
    /// <seealso cref="Ozeki.IOzUpdateNotification" />
    /// <seealso cref="Ozeki.IOzLogSource" />
    /// <seealso cref="Ozeki.IOzConfigProvider" />
    /// <seealso cref="Ozeki.IOzTabpageProvider" />
    [OzA_NiceTypeName("SMS Reporter", Plural = "SMS Reporting")]
    [OzA_Icon("directory_server.png")]
    [OzA_Description("An SMS reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [DataContract(Name = "OzMessageReporter", Namespace = "Ozeki")]
    public class OzMessageReporter : OzMessageDeliveryEngineWatcher, IOzUpdateNotification, IOzLogSource, IOzConfigProvider, IOzTabpageProvider
    {
        /// <summary>
        /// Set by DoConnect and cleared by DoDisconnect, so neither Connect nor Disconnect runs
        /// twice in a row.
        /// </summary>
        bool connected;

        #region Core properties
        /// <summary>
        /// Gets or sets the name of the message reporter.
        /// </summary>
        /// <value>
        /// The name of the message reporter.
        /// </value>
        [DataMember]
        [OzA_Details_ControlTable("Name", Section = "Connection", Order = -4)]
        [OzA_Validator(typeof(OzValidator_CharsAndNumbers))]
        [OzA_NiceTypeName("Name")]
        [OzA_List("Name")]
        [OzA_Form("Name",
            Order = -20,
            Label = "Name",
            TabPage = "General",
            GroupBox = "Connection name",
            Type = typeof(OzGPC_TextBox),
            Description = "Please specify a unique name. This can be anything that helps you identify this reporting connection.",
            Popup = "Only letters and numbers allowed. Do not use any spaces"
            )]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        #endregion

        #region Message reporting dispatchers
        /// <summary>
        /// Messages the created.
        /// </summary>
        /// <param name="task">The message delivery task.</param>
        /// <param name="source">The source connection.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageCreated"/>
        public sealed override void OnMessageCreated(OzMessageDeliveryTask task, OzC source)
        {
            // Only events whose source is an SMS application or connection are reported.
            if (!IsSMSConnection(source)) return;

            // Failures are logged and swallowed, so a broken reporter cannot disturb message
            // delivery.
            try
            {
                PerformMessageCreated(task, source);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while reporting message created. " + e.Message);
            }
        }

        /// <summary>
        /// Messages the forwarded by engine.
        /// </summary>
        /// <param name="task">The message delivery task.</param>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageForwardedByEngine"/>
        public sealed override void OnMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination)
        {
            // Reported when either end of the forward is an SMS connection.
            if (!IsSMSConnection(source) && !IsSMSConnection(destination)) return;

            try
            {
                PerformMessageForwardedByEngine(task, source, destination);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while reporting message forwarded. " + e.Message);
            }
        }

        /// <summary>
        /// Messages the submitted.
        /// </summary>
        /// <param name="task">The message delivery task.</param>
        /// <param name="submitReport">The <see cref="OzSubmitReport"/> sent..</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageSubmitted"/>
        public sealed override void OnMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            // The filter checks the task's routing result, not the connection arguments that are
            // passed on.
            if (
                                    !IsSMSConnection( task.RoutingResult.From ) &&
                                    !IsSMSConnection( task.RoutingResult.Through ) )
            {
                return;
            }

            try
            {
                PerformMessageSubmitted(task, submitReport, creatorConnection, throughConnection);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while reporting message submitted. " + e.Message);
            }
        }

        /// <summary>
        /// Messages the submit failed.
        /// </summary>
        /// <param name="task">The message delivery task.</param>
        /// <param name="submitReport">The <see cref="OzSubmitReport"/> sent..</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageSubmitFailed"/>
        public sealed override void OnMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            if (
                                    !IsSMSConnection(task.RoutingResult.From) &&
                                    !IsSMSConnection(task.RoutingResult.Through))
            {
                return;
            }

            try
            {
                PerformMessageSubmitFailed(task, submitReport, creatorConnection, throughConnection);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error,"Error while reporting message submit failed. " + e.Message);
            }
        }

        /// <summary>
        /// Messages the delivered.
        /// </summary>
        /// <param name="taskID">The task identifier.</param>
        /// <param name="deliveryReport">The delivery report.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageDelivered"/>
        public sealed override void OnMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            // Delivery callbacks carry only a task id, so the filter uses the creator and through
            // connections.
            if (
                                    !IsSMSConnection(creatorConnection) &&
                                    !IsSMSConnection(throughConnection) )
            {
                return;
            }

            try
            {
                PerformMessageDelivered(taskID, deliveryReport, creatorConnection, throughConnection);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while reporting message delivered. " + e.Message);
            }
        }

        /// <summary>
        /// Messages the delivery failed.
        /// </summary>
        /// <param name="taskID">The task identifier.</param>
        /// <param name="deliveryReport">The delivery report.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        /// <seealso cref="OzMessageDeliveryEngineWatcher.OnMessageDeliveryFailed"/>
        public sealed override void OnMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            if (
                                    !IsSMSConnection(creatorConnection) &&
                                    !IsSMSConnection(throughConnection))
            {
                return;
            }

            try
            {
                PerformMessageDeliveryFailed(taskID, deliveryReport, creatorConnection, throughConnection);
            }
            catch(Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Error while reporting message deliery failed. " + e.Message);
            }
        }

        /// <summary>
        /// Determines whether the specified source connection is SMS enabled.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns><c>true</c> if the specified source is a valid sms connection, <c>false</c> otherwise.</returns>
        protected bool IsSMSConnection(OzC source) =>
        source is IOzSMSApplication ||
        source is IOzSMSConnection ||
        source is IOzSMSNetConnection;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance data dir.
        /// </summary>
        /// <value>
        /// The instance data dir.
        /// </value>
        public string InstanceDataDir
        {
            // The folder name is the type name plus either the file-safe item name or, when there
            // is no name, the first 8 characters of the ID. This assumes the ID has at least 8
            // characters.
            get
            {
                // Get a valid file name from the name
                // If there is no name, use ID.
                string s;
                if (string.IsNullOrEmpty(Name))
                {
                    s = ID.Substring(0, 8);
                }
                else
                {
                    s = CyneTraStrings.ToFileName(Name);
                }

                // Instance directory is a subdirectory of the commo class directory.
                string className = CyneTraStrings.ToFileName(EntityDescription.NiceTypeName);
                return Path.Combine(
                    ZenbeNex.DataDir,
                    "Communication",
                    "Reporters",
                    "Connections",
                    className +
                    "_" +
                    s
                );
            }
        }

        #endregion

        #region DoConnect/DoDisconnect Events for connection
        /// <summary>
        /// Does the connect.
        /// </summary>
        public void DoConnect()
        {
            // An unconfigured reporter stays disconnected, and the flag is left unchanged.
            if (!IsConfigured()) { return; }
            if( connected ){ return; }

            // The flag is set before Connect runs, and reset if Connect throws, so a failed start
            // can be retried later.
            connected = true;

            try
            {
                Connect();
            }
            catch(Exception e)
            {
                connected = false;
                OzLogger.Log(M.LogSource, LogLevel.Error,
                    "Could not start reporting. " + e.Message);
            }
        }

        /// <summary>
        /// Does the disconnect.
        /// </summary>
        public void DoDisconnect()
        {
            if (!IsConfigured()) { return; }
            if (!connected) { return; }

            try
            {
                // The flag is cleared whether Disconnect succeeds or throws, so a failed stop is
                // not retried.
                Disconnect();
                connected = false;
            }
            catch(Exception e)
            {
                connected = false;
                OzLogger.Log(M.LogSource, LogLevel.Error,
                    "Could not stop reporting. " + e.Message);
            }
        }
        #endregion

        #region Handle On Updated Events
        /// <summary>
        /// Handles the on updated. Disconnects/Connects depending on the update type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// True if the update is handled, false otherwise.
        /// </returns>
        /// <remarks>
        /// <para> If the item is created, a connect operation takes action;
        /// if it is updated, the connection is restarted with the current configuration. </para>
        /// </remarks>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Created connects the reporter and Updated restarts it with the current settings; any
            // other event type only reaches the base.
            base.HandleOnUpdated(type);
            if (type == OzUpdateEventType.Added)
            {
                DoConnect();
            }
            else if (type == OzUpdateEventType.Updated)
            {
                DoDisconnect();
                DoConnect();
            }

            return true;
        }
        #endregion

        #region IOzLogSource Members

        /// <summary>
        /// Gets the log source.
        /// </summary>
        /// <value>
        /// The log source.
        /// </value>
        public OzLogSource LogSource => M.LogSource;

        #endregion

        /// <summary>
        /// Gets the tabbed pages. 
        /// </summary>
        /// <param name="r">The reporter request</param>
        /// <returns>
        /// A list of provided tab pages.
        /// </returns>
        /// <seealso cref="IOzTabpageProvider.GetTabs"/>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>
            {
                OzGPC_EntityDetails.createTab_Configure( this ),
                OzGPC_EntityDetails.createTab_Events( this ),
            };
        }

		//---------------------------------------------
		#region To be implemented by child classes
		/// <summary>
		/// Performs the message created.
		/// </summary>
		/// <param name="task">The task.</param>
		protected virtual void PerformMessageCreated(OzMessageDeliveryTask task, OzC source)
		{
		}

		/// <summary>
		/// Performs the message forwarded by engine.
		/// </summary>
		/// <param name="task">The task.</param>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		protected virtual void PerformMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination)
		{
		}

		/// <summary>
		/// Performs the message submitted.
		/// </summary>
		/// <param name="task">The message delivery task.</param>
        /// <param name="submitReport">The <see cref="OzSubmitReport"/> recevied.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
		protected virtual void PerformMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
		{
		}

		/// <summary>
		/// Performs the message submit failed.
		/// </summary>
		/// <param name="task">The message delivery task.</param>
        /// <param name="submitReport">The <see cref="OzSubmitReport"/> received.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        protected virtual void PerformMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
		{
		}

		/// <summary>
		/// Performs the message delivered.
		/// </summary>
		/// <param name="taskID">The task identifier.</param>
		/// <param name="deliveryReport">The <see cref="OzDeliveryReport"/> received.</param>
		/// <param name="creatorConnection">The creator connection.</param>
		/// <param name="throughConnection">The through connection.</param>
		protected virtual void PerformMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
		{
		}

		/// <summary>
		/// Performs the message delivery failed.
		/// </summary>
		/// <param name="taskID">The task identifier.</param>
        /// <param name="deliveryReport">The <see cref="OzDeliveryReport"/> received.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
		protected virtual void PerformMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
		{
		}

        /// <summary>
        /// Connects this instance. To be implemented by child classes.
        /// </summary>
        public virtual void Connect()
        {
        }

        /// <summary>
        /// Disconnects this reporting engine. To be implemented by child classes.
        /// </summary>
        /// <param name="reason">The reason of the disconnection.</param>
        public virtual void Disconnect(string reason = "")
        {
        }

        /// <summary>
        /// Determines whether this instance is configured. To be implemented by child classes.
        /// </summary>
        /// <returns>True if configured, false otherwise</returns>
        protected virtual bool IsConfigured()
        {
            // The base default is false, so a subclass that does not override this never connects.
            return false;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OzMessageReporter"/> class.
        /// </summary>
        public OzMessageReporter()
        {
        }

        #region Overrides of OzEntity
        /// <inheritdoc />
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {

            base.InitLoadedOrCreated(createAction);
            // A loaded or newly created item always starts out disconnected, whatever flag value
            // it was saved with.
            connected = false;
        }

        #endregion
    }
}
