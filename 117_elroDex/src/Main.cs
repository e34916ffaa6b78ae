/*
 * Bridges the host SMS server to a remote provider's SOAP services for sending, polling and
 * notification of SMS. The host drives Main through its callbacks in order. OnInit sets up the
 * logger, OnConfigure fills the settings object, OnStart gets a service host manager, and
 * OnConnect builds three SOAP clients, opens a local callback endpoint, subscribes to
 * notifications and starts a polling timer and a daily cleanup timer. Outgoing messages go through
 * OnSubmit, while incoming messages arrive by polling or through the callback endpoint and are
 * handed to SmsServer. Correlators of sent messages that still await a delivery receipt are kept
 * in a dictionary, locked on itself, and saved to a file on disconnect.
 */
namespace elroDex {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Web.Services.Protocols;
	using System.ServiceModel;
	using System.Timers;
	using System.Runtime.Serialization;
	using System.IO;
	using System.Text;

	using elroDex.CPS;
	using elroDex.CPS.SendSmsService;
	using elroDex.CPS.ReveiceSmsService;
	using elroDex.CPS.SmsNotificationManagerService;
	using elroDex.Conversion;

	using CyneTra;
	using OzConnectionAPI = ozConnectionAPI;

	/// <summary>
	/// OnDisconnect is the teardown path that also unsubscribes and saves state; Dispose only
	/// releases the SOAP clients and timers.
	/// </summary>
	public class Main : OzConnectionAPI.OzConnectionEventsImpl, IDisposable
	{
		/// <summary>
		/// Static, so it is shared by every Main in the process; it holds the server of the first
		/// instance whose OnInit ran with a non-null SmsServer, and later instances leave it
		/// unchanged.
		/// </summary>
		public static OzConnectionAPI.IConnection StaticSmsServer;

		private elroDex_ConfigForm configurationForm = null;
		readonly TDCCPSConnectionSettings configuration;
		ozError TDCError = null;
		/// <summary>
		/// Holds the result of the subscription made in OnConnect; OnDisconnect unsubscribes only
		/// when it is true.
		/// </summary>
		bool Notificated = false;

		TDCServiceHost WebServiceForTDCNotifier = null;
		SendSmsSSLService SendSmsToTDCClient = null;
		SmsNotificationManagerSSLService SmsNotificationManagerToTDCClient = null;
		ReceiveSmsSSLService PollSmsRequestToTDCClient = null;

		/// <summary>
		/// Maps the correlator of each sent message that asked for a delivery receipt to the local
		/// time it was sent. OnSubmit adds, the receipt callback removes, the cleanup timer
		/// expires, and the serialize and deserialize methods persist the entries; every access
		/// locks on the dictionary itself.
		/// </summary>
		Dictionary<String, DateTime> DependingDateTimedMessageCorrelators = null;
		TDCServiceHostManager TDCServiceHostManager = null;

		Timer PollTimer = null;
		Timer CleanMessageIDsTimer = null;

		public string CorrelatorInTDC {
			get {
				// configuration is readonly and assigned in the constructor, so this throw cannot
				// fire once the object exists.
				if (configuration == null)
					throw new Exception("Impossible situation");
				return (string)configuration.DefaultCorrelator.Clone();
			}
		}

		public Main()
			: base() {
			// The active notification list is seeded with the initial default correlator. Later
			// changes to DefaultCorrelator in OnConfigure do not update the list.
			configuration = new TDCCPSConnectionSettings();
			configuration.ActiveNotificationCorrelators = new LinkedList<String>();
			configuration.DefaultCorrelator = "OzekiNG";
			configuration.ActiveNotificationCorrelators.AddFirst(configuration.DefaultCorrelator);

			DependingDateTimedMessageCorrelators = new Dictionary<string, DateTime>();
		}

		public void Reinit() {
		}

		public override void OnInit() {
			//ServiceProvider side data
			Description.ServiceProviderConnectionName = "TDC CPS Connection";
			Description.ServiceProviderConnectionDescription = "TDC's new Aepona based connection";
			Description.ServiceProviderProtocol = "TDC";
			Description.ServiceProviderConnectionIcon80X56 = "tdccps.gif";
			Description.Page = "IP SMS connections, service provider specific (SMS)";
			Description.LicenceName = "TDC";
			Description.Order = 28;
			// TDCError is created only when a server is present, which is why several methods
			// check it for null before reporting.
			if (SmsServer != null) {
				if (StaticSmsServer == null)	//if StaticSmsServer not instantiated
					StaticSmsServer = SmsServer;
				TDCError = new ozError(SmsServer.Logwriter);
				TDCError.Report(4614, "TDC provider initialized.");
			}
		}

		public override void OnConfigure(ozHashtable settings, StringBuilder error) {
			OzValueProperties value;
			//Account data
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Username", settings, "Username", error);
			configuration.Username = value.GetStringParamValue;
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Password", settings, "Password", error);
			configuration.Password = value.GetStringParamValue;

			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "LocalEndPoint", settings, "http://localhost:8080", error);
			// The Uri constructor throws on a malformed value, and nothing in this method catches
			// it.
			configuration.LocalEndPoint = new Uri(value.GetStringParamValue);
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ServiceName", settings, "SmsNotificationClient", error);
			configuration.ServiceName = value.GetStringParamValue;
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Phonenumber", settings, "", error);
			configuration.SmsServiceActivationNumber = value.GetStringParamValue;
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PollingPeriod", settings, "1", error);
			// Values outside 1..60 become 60, not the nearest bound: 0 or -5 gives 60, 61 gives
			// 60, and 45 stays 45.
			configuration.PollingPeriod = value.GetInt32ParamValue;
			// Constrains the number of minutes to the range 1..60
			if (configuration.PollingPeriod <= 0 || configuration.PollingPeriod >= 61)
				configuration.PollingPeriod = 60;

			//TDC side specific data
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Operator", settings, "", error);
			// Whenever SmsServer is non-null, this value is replaced further down by the server's
			// instance id.
			configuration.DefaultCorrelator = value.GetStringParamValue;

			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "SmsNotificationUserID", settings, "", error);
			// Each user ID is trimmed, and an empty result is only logged, not rejected; each is
			// passed to the constructor of one SOAP client in OnConnect.
			configuration.SmsNotificationUserIDHash = value.GetStringParamValue.Trim();
			if (configuration.SmsNotificationUserIDHash.Length == 0)
				TDCError.Report(4615, "Sms Notification UserID was empty.");
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "SendSmsUserID", settings, "", error);
			configuration.SendSmsUserIDHash = value.GetStringParamValue.Trim();
			if (configuration.SendSmsUserIDHash.Length == 0)
				TDCError.Report(4615, "Send Sms UserID was empty.");
			value = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ReceiveSmsUserID", settings, "", error);
			configuration.ReceiveSmsUserIDHash = value.GetStringParamValue.Trim();
			if (configuration.ReceiveSmsUserIDHash.Length == 0)
				TDCError.Report(4615, "Receive Sms UserID was empty.");

			// The correlator then names this instance everywhere: the notification subscription,
			// message polling, and the file of pending receipt correlators.
			if (SmsServer != null)
				configuration.DefaultCorrelator = SmsServer.InstanceId;

			if (TDCError != null) {
				TDCError.Report(4615, "Polling period set to " + configuration.PollingPeriod.ToString() + " minute(s).");
				TDCError.Report(4615, "TDC provider is configured.");
			}
		}

		public override System.Windows.Forms.Form OnGetConfigformControl() {
			// The form is built once and the same instance is returned on later calls.
			if (configurationForm != null)	//if form is alredy constructed
				return configurationForm;
			return configurationForm = new elroDex_ConfigForm();
		}

		public override string OnGetConfigFormControlName() {
			return "elroDex.elroDex_ConfigForm";
		}

		public override void OnStart() {
			if (SmsServer == null)
				return;
			// Without this manager InitWebServiceForTDCNotifier returns false, so OnConnect skips
			// the callback host and subscription and only starts polling.
			this.TDCServiceHostManager = TDCServiceHostManager.CreateInstance(SmsServer.ExeDir, TDCError);
		}

		//Register on TDC
		public override int OnConnect() {
			// The return value is 1 when connected and 0 otherwise.
			if (SmsServer == null)
				return 0;

			//Calling the TDC's web services
			try {
				if (TDCError != null)
					TDCError.Report(4619, "TDC service provider trying to connect...");

				// All three clients share the account username and password but each gets its own
				// service-specific user ID.
				SmsNotificationManagerToTDCClient = new SmsNotificationManagerSSLService(configuration.SmsNotificationUserIDHash);
				SmsNotificationManagerToTDCClient.Credentials = new NetworkCredential(configuration.Username, configuration.Password);
				SmsNotificationManagerToTDCClient.PreAuthenticate = true;

				SendSmsToTDCClient = new SendSmsSSLService(configuration.SendSmsUserIDHash);
				SendSmsToTDCClient.Credentials = new NetworkCredential(configuration.Username, configuration.Password);
				SendSmsToTDCClient.PreAuthenticate = true;

				PollSmsRequestToTDCClient = new ReceiveSmsSSLService(configuration.ReceiveSmsUserIDHash);
				PollSmsRequestToTDCClient.Credentials = new NetworkCredential(configuration.Username, configuration.Password);
				PollSmsRequestToTDCClient.PreAuthenticate = true;

				//Prepare for receiving Prepar host and stop former if necessary
				StopSMSAndDeliveryNotification(configuration.DefaultCorrelator);
				// The unsubscribe just above clears any subscription left under this correlator,
				// and its failure is only logged. Subscribing and loading the saved correlators
				// happen only when the callback host was added, and a failed subscription leaves
				// Notificated false.
				if (InitWebServiceForTDCNotifier()) {
					Notificated = StartSMSAndDeliveryNotification(configuration.DefaultCorrelator);
					DeserializeDependingSmsIDs();
				}

				//Start Polling if necessary
				PollTimer = new Timer();
				// PollingPeriod is in minutes and limited to 1..60, so the interval runs from
				// 60000 ms to 3600000 ms. Polling is started even when the callback host could not
				// be added.
				PollTimer.Interval = configuration.PollingPeriod * 60000;//must be milliseconds
				PollTimer.Enabled = true;
				PollTimer.AutoReset = true;	//infinite loop
				PollTimer.Elapsed += new ElapsedEventHandler(PollTimer_Elapsed);
				PollTimer.Start();

				//Clean Message ID Timer
				CleanMessageIDsTimer = new Timer();
				// The cleanup runs every 24 hours and drops pending correlators older than seven
				// days.
				CleanMessageIDsTimer.Interval = 86400000; //A day
				CleanMessageIDsTimer.AutoReset = true;	//infinite loop
				CleanMessageIDsTimer.Elapsed += new ElapsedEventHandler(CleanMessageIDsTimer_Elapsed);
				CleanMessageIDsTimer.Start();

				//The end of set up
				TDCError.Report(4619, "Polling started.");

				if (TDCError != null)
					TDCError.Report(4619, "TDC service provider is connected.");
				return 1;
			} catch (Exception e) {
				// OnDisconnect tears down whatever part of the setup was built before the failure,
				// including writing the correlator file.
				TDCError.Report(4603, "creating connection: " + e.GetType().ToString() + " with message " + e.Message);
				if (PollTimer != null)
					PollTimer.Stop();
				OnDisconnect();
				return 0;
			}
		}

		// Cleans the message when the remaining correlators hasn't been claimed for a week yet
		void CleanMessageIDsTimer_Elapsed(object sender, ElapsedEventArgs e) {
			// Expired entries are removed, and the file is rewritten inside the cleanup method.
			CleanDependingDateTimedMessageCorrelators(TimeSpan.FromDays(7));
		}

		void PollTimer_Elapsed(object sender, ElapsedEventArgs e) {
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so polling runs off the
			// host's calling thread.
			TDCError.Report(4623, "Sms polling from TDC activated.");
			MessagePolling();
		}

		public override int OnSubmit(OzConnectionAPI.OzConnectionSMS ozSms, ref int errorCode, ref string errorMessage) {
			// OnSubmit returns 0 on success and 1 on failure. A null message fails with errorCode
			// 0.
			if (ozSms == null) {
				errorCode = 0;
				errorMessage = "Null sms object is received from core.";
				return 1;
			}

			//Check of sms parts
			int errorNum;
			// A non-zero result from the converter is passed straight back to the core as the
			// error code.
			if ((errorNum = SmsConverter.IsSendableOnTDC(ozSms)) != 0) {
				errorCode = errorNum;
				errorMessage = "Can't send on TDC CPS";
				return 1;
			}

			//Send notification per message setup
			String[] receivers = { "tel:" + ozSms.Receiver };
			// The account username is used as the sender address, and the receiver is sent as a
			// tel: URI.
			String sender = configuration.Username;
			CPS.SendSmsService.ChargingInformation notUsed = null;

			CPS.SendSmsService.SimpleReference messageReference = null;
			if (ozSms.Deliveryreportrequest) {
				messageReference = new CPS.SendSmsService.SimpleReference();
				messageReference.correlator = ozSms.MessageId;
				messageReference.endpoint = configuration.LocalEndPoint.AbsoluteUri + configuration.ServiceName;
				messageReference.interfaceName = "notifySmsDeliveryReceipt";
			}

			//Sending part
			errorNum = 0;
			try {
				String receipt;

				//Following two lines decide the success of sending
				lock (SendSmsToTDCClient) {
					// The lock serializes use of the one shared client. Encoded messages go out as
					// UDH plus user data, and the rest go out as text.
					if (ozSms.Encoded)
						receipt = SendSmsToTDCClient.sendSmsBinary(receivers, sender, notUsed, ozSms.Udh, ozSms.Ud, 0, false, 0, false, 0, false, messageReference);
					else
						receipt = SendSmsToTDCClient.sendSms(receivers, sender, notUsed, ozSms.MessageData, messageReference);
				}
				// The correlator is recorded only after the send call returned without an
				// exception. A repeated MessageId makes Add throw ArgumentException, which the
				// handler below catches, so the call reports 1 even though the message was already
				// sent.
				lock (DependingDateTimedMessageCorrelators) {
					if (ozSms.Deliveryreportrequest)
						DependingDateTimedMessageCorrelators.Add(messageReference.correlator, DateTime.Now);
				}
				// The provider's receipt is stored on the message as its callback id.
				ozSms.CallbackId = receipt;

				errorNum = 0;
			} catch (ArgumentException ae) {  //Invalid parameter sent to TDC
				TDCError.Report(4605, "Send sms " + ae.Message);
				errorNum = 1;
			} catch (SoapException f) { //Failure on TDC side
				// The fault detail text is logged when present, and the fault message otherwise.
				if (f.Detail != null)
					TDCError.Report(4609, "Send sms " + f.Detail.InnerText);
				else
					TDCError.Report(4609, "Send sms " + f.Message);

				errorNum = 1;
			} catch (System.Net.WebException w) {
				TDCError.Report(4606, "Send sms " + w.Message + " " + w.Status);
				errorNum = 1;
			} catch (Exception e) {
				TDCError.Report(4603, "Send sms " + e.Message);
				errorNum = 1;
			}

			// Here errorNum is 0 after a completed send and 1 after any caught exception.
			return errorNum;
		}

		public override void OnDisconnect() {
			if (SmsServer == null)
				return;

			// Timers are stopped, disposed and nulled so that a later OnConnect builds fresh ones.
			if (PollTimer != null) {
				PollTimer.Enabled = false;
				PollTimer.Stop();
				PollTimer.Dispose();
				PollTimer = null;
			}
			if (CleanMessageIDsTimer != null) {
				CleanMessageIDsTimer.Enabled = false;
				CleanMessageIDsTimer.Stop();
				CleanMessageIDsTimer.Dispose();
				CleanMessageIDsTimer = null;
			}

			//DeNotification
			if (Notificated) {
				StopSMSAndDeliveryNotification(configuration.DefaultCorrelator);
				TDCError.Report(4621, "Delivery notification is stopped on the server of TDC.");
			}

			// The pending correlators are saved on every disconnect, whether or not a subscription
			// was made.
			if (SerializeDependingSmsIDs())
				TDCError.Report(4621, "Depending sms ids are written to file : " + configuration.DefaultCorrelator + "Correlators.bin");

			//else we can not close it
			if (this.TDCServiceHostManager != null) {
				// The manager removes the host for this endpoint and service name. The local
				// reference is then closed only if still open, and cleared either way.
				this.TDCServiceHostManager.RemoveServiceHost(this, configuration.LocalEndPoint, configuration.ServiceName);
				TDCError.Report(4621, "Service host stoped for " + configuration.DefaultCorrelator + ".");
			}

			//Close receiving part
			if (WebServiceForTDCNotifier != null) {
				if (WebServiceForTDCNotifier.State == CommunicationState.Opened)
					WebServiceForTDCNotifier.Close();
				WebServiceForTDCNotifier = null;
			}
		}
		public override void OnPoll() {
			// Only the base behaviour runs here; polling of the provider is driven by PollTimer
			// instead.
			base.OnPoll();
		}

		void MessagePolling() {
			if (configuration == null)
				return;
			Int32 totalReceived = 0;
			try {
				CPS.ReveiceSmsService.SmsMessage[] receivedSmss = null;
				// Polling repeats until a call returns null or an empty array. For batches of 5, 3
				// and then 0, the loop makes three calls and totalReceived ends at 8.
				do { //Polling for TDC
					receivedSmss = null;
					receivedSmss = PollSmsRequestToTDCClient.getReceivedSms(configuration.DefaultCorrelator);
					if (receivedSmss != null) {
						totalReceived += receivedSmss.Length;
						TDCError.Report(4623, "Polled " + receivedSmss.Length.ToString() + "sms from TDC server.");

						foreach (CPS.ReveiceSmsService.SmsMessage i in receivedSmss)  //Send sms to the OZEKI NG
						{
							// Each message is converted and handed to the host one at a time, in
							// the order the provider returned them.
							OzConnectionAPI.OzConnectionSMS sms = SmsConverter.ToOzConnectionSMS(i);
							SmsServer.MessageReceived(sms);
						}
					}
				} while (receivedSmss != null && receivedSmss.Count() != 0);  //Do it until the last message count is 0.
				receivedSmss = null;
				return;
			} catch (System.Web.Services.Protocols.SoapException soape) { //Failure on TDC side 
				if (soape.Detail != null)
					TDCError.Report(4609, "Poll sms " + soape.Detail.InnerText);
				else
					TDCError.Report(4609, "Poll sms " + soape.Message);
				return;
			} catch (System.Net.WebException w) {
				TDCError.Report(4606, "Poll sms " + w.Message + " " + w.Status);
				return;
			} catch (Exception e) {
				TDCError.Report(4603, "Poll sms " + e.Message);
				return;
			} finally {
				// The total is logged even after an exception, counting only the batches received
				// before it.
				TDCError.Report(4627, "Totally polled " + totalReceived.ToString() + " sms.");
			}
		}

		public override void OnShutdown() {
			if (TDCError != null)
				TDCError.Report(4624);
			base.OnShutdown();
		}

		/// <summary>
		/// Called through the local callback host when the provider pushes an incoming message; the
		/// message is converted and handed to the host.
		/// </summary>
		public void notifySmsReceptionFromTDC(notifySmsReception request) {
			OzConnectionAPI.OzConnectionSMS sms = SmsConverter.ToOzConnectionSMS(request);
			SmsServer.MessageReceived(sms);
		}

		/// <summary>
		/// Receipt callback from the provider. The pending entry is removed under the lock, an
		/// unknown correlator is only logged, and the report is forwarded either way. Only a null
		/// request returns early without forwarding.
		/// </summary>
		public void notifySmsDeliveryReceiptFromTDC(notifySmsDeliveryReceipt request) {
			OzConnectionAPI.OzConnectionDeliveryReport report = DeliveryReportConverter.ToOzConnectionDeliveryReport(request);

			lock (DependingDateTimedMessageCorrelators)//for toString and for searching and erasing
			{
				if (request == null) {
					TDCError.Report(4603, "request object is null");
					return;
				}
				if (DependingDateTimedMessageCorrelators.ContainsKey(request.correlator))
					DependingDateTimedMessageCorrelators.Remove(request.correlator);
				else
					TDCError.Report(4605, "(" + request.correlator + ") not found in correlators correlated to sent messages.");
			}

			SmsServer.DeliveryReportReceived(report);
		}

		private void WebServiceForTDCNotifier_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e) {
			TDCError.Report(4601, e.Message.ToString());
		}

		/// <summary>Construct WebService for TDCNotifier</summary>
		/// <returns>Successful initialization or not (true=successful, false=failed)</returns>
		private Boolean InitWebServiceForTDCNotifier() {
			// The manager is null when OnStart returned early because no server was present.
			if (this.TDCServiceHostManager == null)
				return false;
			try {
				// The added handler logs messages the host receives but cannot dispatch.
				WebServiceForTDCNotifier = this.TDCServiceHostManager.AddServiceHost(this, configuration.LocalEndPoint, configuration.ServiceName);
				WebServiceForTDCNotifier.UnknownMessageReceived += new EventHandler<UnknownMessageReceivedEventArgs>(WebServiceForTDCNotifier_UnknownMessageReceived);
				TDCError.Report(4629);
				return true;
			} catch (ArgumentException ae) //The provided address is invalid.
			{
				TDCError.Report(4608, "Initialize webservice. " + ae.Message);
				return false;
			} catch (ObjectDisposedException ode) //Trying to close without initialization.
			  {
				TDCError.Report(4602, "Initialize webservice. " + ode.Message);
				return false;
			} catch (InvalidOperationException ioe) { //If the communication object does not have an address
				TDCError.Report(4602, "Initialize webservice. " + ioe.Message);
				return false;
			} catch (TimeoutException fe) { //If a default timeout elapses before the Close operation completes
				TDCError.Report(4602, "Initialize webservice. " + fe.Message);
				return false;
			} catch (CommunicationObjectFaultedException fe) { //If an error occurs while the communication object state is transitioning to ICommunicationObject.Closed
				TDCError.Report(4602, "Initialize webservice " + fe.Message);
				return false;
			} catch (Exception e) { //General exception
				TDCError.Report(4603, "Initialize webservice " + e.Message);
				return false;
			}
		}

		/// <summary>Web Service call for subscribing notifications for TDCNotifier</summary>
		/// <returns>Successful initialization or not (true=successful, false=failed)</returns>
		private Boolean StartSMSAndDeliveryNotification(String correlator) {
			// An empty correlator is rejected before any call is made, and the same check guards
			// the unsubscribe method.
			if (correlator.Length == 0) {
				TDCError.Report(4605, correlator + " in web service notification.");
				return false;
			}
			if (configuration == null) {
				TDCError.Report(4604, "Web service notification, no configuration was instantiated.");
				return false;
			}

			try {
				CPS.SmsNotificationManagerService.SimpleReference callbackRef = new CPS.SmsNotificationManagerService.SimpleReference();
				callbackRef.correlator = correlator;
				// The callback target is built from the same endpoint formula as in OnSubmit, but
				// with the reception interface.
				callbackRef.endpoint = configuration.LocalEndPoint.AbsoluteUri + configuration.ServiceName;
				callbackRef.interfaceName = "notifySmsReception";

				// The activation number is sent as a tel: URI; an empty setting yields just tel:.
				String wholeAddress = "tel:" + configuration.SmsServiceActivationNumber;
				String notUsed2 = null;
				SmsNotificationManagerToTDCClient.startSmsNotification(callbackRef, wholeAddress, notUsed2);

				TDCError.Report(4630, "Web service subscribed succesfully to TDC notification with " + callbackRef.endpoint + " and correlator " + callbackRef.correlator);
				return true;
			} catch (SoapException soape) //Failure on TDC side
			  {
				if (soape.Detail != null)
					TDCError.Report(4609, "Web service notification " + soape.Detail.InnerText);
				else
					TDCError.Report(4609, "Web service notification " + soape.Message);

				return false;
			} catch (WebException w) {//Web exceptions
				TDCError.Report(4606, "Web service notification " + w.Message + " " + w.Status);
				return false;
			} catch (Exception e) {//General exception
				TDCError.Report(4603, "Web service notification " + e.Message);

				return false;
			}
		}

		/// <summary>Web Service call for canceling the subscription of notifications for TDCNotifier</summary>
		/// <returns>Successful initialization or not (true=successful, false=failed)</returns>
		private Boolean StopSMSAndDeliveryNotification(String correlator) {
			if (correlator.Length == 0) {
				TDCError.Report(4605, correlator + " in web service unsubscription");
				return false;
			}
			if (configuration == null) {
				TDCError.Report(4604, "Web service unsubscription");
				return false;
			}
			try {
				// The subscription is cancelled by correlator alone, so it must match the one used
				// when subscribing.
				SmsNotificationManagerToTDCClient.stopSmsNotification(correlator);

				TDCError.Report(4631, "Web service unsubscribed succesfully from TDC notification.");
				return true;
			} catch (SoapException soape) //Failure on TDC side
			  {
				if (soape.Detail != null)
					TDCError.Report(4609, "Web service unsubscription " + soape.Detail.InnerText);
				else
					TDCError.Report(4609, "Web service unsubscription " + soape.Message);

				return false;
			} catch (WebException w) {//Network Errors          
				TDCError.Report(4606, "Web service unsubscription " + w.Message + " " + w.Status);
				return false;
			} catch (Exception e) {//Various exceptions
				TDCError.Report(4603, "Web service unsubscription " + e.Message);
				return false;
			}
		}

		/// <summary>Saves send sms IDs to file</summary>
		private Boolean SerializeDependingSmsIDs() {
			// For a correlator abc, the file is abcCorrelators.bin, a relative path resolved
			// against the current directory. DataContractSerializer writes XML into it despite the
			// extension.
			String fileName = configuration.DefaultCorrelator + "Correlators.bin";
			Stream FileStream = null;
			try {
				DataContractSerializer formatter = new DataContractSerializer(typeof(Dictionary<String, DateTime>));
				// FileMode.Create overwrites any earlier file. Only argument, IO and security
				// exceptions are caught; others propagate to the caller.
				FileStream = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
				// The lock is held only while writing, so senders and receipt callbacks wait just
				// for the write itself.
				lock (DependingDateTimedMessageCorrelators)
					formatter.WriteObject(FileStream, DependingDateTimedMessageCorrelators);
				TDCError.Report(4628, "Pending DLR ids witten to " + fileName + " .");
				return true;
			} catch (ArgumentException ae)
			  {
				TDCError.Report(4607, "create " + fileName + ". The exception message is '" + ae.Message + "'");
				return false;
			} catch (IOException ioe)	 //IO error
			  {
				TDCError.Report(4607, "create " + fileName + " unknown with exception message '" + ioe.Message + "'");
				return false;
			} catch (System.Security.SecurityException se) {
				TDCError.Report(4607, "create " + fileName + ", the service provider does not have permission. Exception message '" + se.Message + "'");
				return false;
			} finally {
				if (FileStream != null)
					FileStream.Close();
			}
		}

		/// <summary>Load send sms IDs to file</summary>
		private Boolean DeserializeDependingSmsIDs() {
			string fileName = configuration.DefaultCorrelator + "Correlators.bin";
			Stream FileStream = null;
			try {
				DataContractSerializer formatter = new DataContractSerializer(typeof(Dictionary<String, DateTime>));
				// A missing file raises FileNotFoundException, which is caught before the broader
				// IOException. In that case the method returns false and the in-memory dictionary
				// stays as it was.
				FileStream = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				lock (DependingDateTimedMessageCorrelators)
					DependingDateTimedMessageCorrelators = (Dictionary<String, DateTime>)formatter.ReadObject(FileStream);
				TDCError.Report(4628, "Pending DLR ids are loaded form " + fileName + ".");
				return true;
			} catch (ArgumentException ae)
			  {
				TDCError.Report(4607, "read " + fileName + ". The exception message is '" + ae.Message + "'");
				return false;
			} catch (FileNotFoundException fne)
			  {
				TDCError.Report(4607, "read " + fileName + ". The exception message is '" + fne.Message + "'");
				return false;
			} catch (IOException ioe)	//IO error
			  {
				TDCError.Report(4607, "read " + fileName + " unknown with exception message '" + ioe.Message + "'");
				return false;
			} catch (System.Security.SecurityException se) {
				TDCError.Report(4607, "read " + fileName + ", the service provider does not have permission. Exception message '" + se.Message + "'");
				return false;
			} catch (SerializationException sere) {
				TDCError.Report(4607, "read " + fileName + ". The exception message is '" + sere.Message + "'");
				return false;
			} finally {
				if (FileStream != null)
					FileStream.Close();
			}
		}

		/// <summary>
		/// Lets other code ask whether a correlator still awaits a delivery receipt.
		/// </summary>
		public Boolean IsInSentMessageCorrelators(String correlator) {
			lock (DependingDateTimedMessageCorrelators)
				return DependingDateTimedMessageCorrelators.ContainsKey(correlator);
		}

		private void CleanDependingDateTimedMessageCorrelators(TimeSpan span) {
			// The cutoff is now minus span. With a seven-day span on day 10, the cutoff is day 3:
			// an entry from day 2 is removed and one from day 4 is kept.
			DateTime lastWeek = DateTime.Now - span;

			int num;
			lock (DependingDateTimedMessageCorrelators) {
				// The keys are copied with ToList before removal, because removing from a
				// dictionary while enumerating it throws.
				IEnumerable<string> messageIds = DependingDateTimedMessageCorrelators.Where(kvp => lastWeek > kvp.Value).Select(kvp => kvp.Key).ToList();
				num = messageIds.Count();
				foreach (string s in messageIds) {
					DependingDateTimedMessageCorrelators.Remove(s);
				}
			}
			// The file is rewritten after each cleanup so the saved entries match the ones in
			// memory.
			TDCError.Report(4628, "Cleaned older pending DLRs (" + num + ") than " + lastWeek.ToString() + " .");

			//Update the file.
			SerializeDependingSmsIDs();
		}

		/// <summary>
		/// Dispose does not unsubscribe, close the callback host or save the correlators; those
		/// steps happen only in OnDisconnect.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		protected virtual void Dispose(bool c) {
			if (SmsNotificationManagerToTDCClient != null)
				SmsNotificationManagerToTDCClient.Dispose();
			if (SendSmsToTDCClient != null)
				SendSmsToTDCClient.Dispose();
			if (PollSmsRequestToTDCClient != null)
				PollSmsRequestToTDCClient.Dispose();
			if (PollTimer != null)
				PollTimer.Dispose();
			if (CleanMessageIDsTimer != null)
				CleanMessageIDsTimer.Dispose();

			GC.SuppressFinalize(this);
		}
	}
}
