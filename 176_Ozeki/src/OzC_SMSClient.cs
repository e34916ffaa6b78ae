using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.Text.RegularExpressions;
namespace Ozeki
{
//------------------------------------------------------------------------------
	/// <summary>
	/// Ozeki object, which connects to a remote server somehow. <br />
	/// It fires events OnConnect and OnDisconnected.<br />
	/// Possible reasons to disconnect: the component has been disconnected by a call
	/// of the Disconnect method, the remote server doesnt reply
	/// in a given period or an error occurs.<br />
	/// The event will provide a DisconnectReason value in its EventArgs to reveal the reason.<br />
	/// 
	/// It can be used as a phone by the Msg.Out method or with the Msg object
	/// for a two way personal SMS communication, e.g. a Mobile Phone GSM Modem.<br />
	/// </summary>
	[DataContract(Name = "OzC_SMSClient", Namespace="Ozeki")]
	[OzA_NiceTypeName("SMS", ShortName="SMS", Plural="SMS")]
	[OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessageMini.svg")]
	public class OzC_SMSClient : OzC, IOzMH_SubscriptionHandler, IOzMH, IOzHumanMessaging_SendAndReceive,
		IOzHumanMessaging_Send, IOzChat, IOzTestFormProvider, IOzNotificationTarget, IOzMonitored
	{
		#region Private fields (22)

		private bool _trialFlagConfigured = false;
		private bool _trialFlag = false;
		private Random rnd;
		/// <summary>
		/// protocol stack of the driver - either modem(s) or SMSC
		/// </summary>
		protected OzProtocolStack ProtocolStack = null;
		private List<string> partialSubmitReferences;
		private List<OzDeliveryReport> partialSubmitReports;
		public const string TEMP_TAG_TASK = "Task";
		private int WindowSize = 0;
		#endregion Protected fields

		protected void OutToEngine(OzMessage message)
		{
			if ( String.IsNullOrEmpty(message.ToAddress) )
			{
				// if this message has no destination address
				// when received, use the telephone number defined in the configuration as destinaton address
				message.ToAddress = Conf_C_SMSClient.TelephoneNumber;
			}

			OzMessageDeliveryTask task = new OzMessageDeliveryTask(message);
			OzLogger.Log(LogSource, LogLevel.Debug, "Message received. " + task);
			Msg.Out(task);
			if ( PowerHost.HasPower<OzPowerSubscribers>() )
				PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(message);
		}
		public void ReplaceToTrialMessage(OzMessageDeliveryTask task)
		{
			if (!IsTrial())
				return;

			// insert trial notice only in X% of SMS
			// in general 1/12 chance is to replace message text field with 'trial notice' text
			if (rnd.Next(12) != 3)
				return;

			task.Message.Text = "Ozeki SMS Gateway Trial license. www.gateway-vendor.example";
		}

		private bool IsTrial()
		{
			// The license is looked up once. Later calls reuse the cached flag, and the Random
			// object is created on that first call.
			if (_trialFlagConfigured)
				return _trialFlag;
			OzLicenseCode lc = OzFeatureSMS.Instance.GetBestSMSLicense();
			// Without any license the program is not activated: it sends as a trial.
			_trialFlag = lc == null || lc.IsTrial;
			rnd = new Random();
			_trialFlagConfigured = true;
			return _trialFlag;
		}

		#region Disposing (6)

		protected override void CreatePowers()
		{
			base.CreatePowers();
			CreatePower(typeof(OzPowerFolderListSMS));
			CreatePower(typeof(OzPowerMessaging_MPM));
			CreatePower(typeof(OzPowerMessaging_Odometer));
			CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerDeliveryReports));
			CreatePower(typeof(OzPowerUninstall));
		}
		#endregion Disposing
		#region Public methods

		#region Public properties (24)
		/// <summary>
		/// Creates a LeadGui object, which can be processed by the GUI
		/// to draw this component and to interact with the user to configure and handle it.
		/// </summary>
		public override OzGPC GetTestGPC()
		{
			return new OzGPC_SMS_Test(this);
		}
		public virtual OzP Tester_GetProtocolLayerForPduInject()
		{
			return null;
		}
		public virtual OzPDUString Tester_PreparePduBeforeInject(OzPDUString guiData)
		{
			return guiData;
		}
		/// <summary>
		/// Creates tab pages of the form item Windows
		/// GeneratePropertySheet tag.
		/// </summary>
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			return base.GetTabs(r);
		}
	   
		#endregion Public methods
		public event EventHandler<OzPDUTransferEventArgs> OnSubmitSuccessful;
		private void CallOnSMSSubmitSuccessful(OzPDUTransferEventArgs e)
		{
			OzEventArgsExtension.Raise(OnSubmitSuccessful, this, e);
		}
//------------------------------------------------------------------------------
		public event EventHandler<OzPDUTransferEventArgs> OnSubmitFailed;
		private void CallOnSMSSubmitFailed(OzPDUTransferEventArgs e)
		{
			OzEventArgsExtension.Raise(OnSubmitFailed, this, e);
		}
		#endregion
		#region Message sending

		private void updateOriginator(OzMessage msg)
		{
			string originator = msg.FromAddress;
			// When the sender is not overridable, the configured number always wins if it is
			// valid. An invalid configured number is logged, and the message's own sender is then
			// tried.
			if ( !Conf_C_SMSClient.Overridable )
			{
				if ( isValidTelephoneNumberOrAlphanumericAddress(Conf_C_SMSClient.TelephoneNumber) )
				{
					msg.FromAddress = Conf_C_SMSClient.TelephoneNumber;
					return;
				}
				OzLogger.Log(LogSource, LogLevel.Information, 
					"The telephone number specified for this connection in the configuration form is not valied."
					+Conf_C_SMSClient.TelephoneNumber);
			}

			if ( isValidTelephoneNumberOrAlphanumericAddress(originator)  )
				return;

			// A sender that fails validation is replaced by the configured number. If that is also
			// invalid, a sender is derived from it.
			msg.FromAddress = Conf_C_SMSClient.TelephoneNumber;

			if ( !isValidTelephoneNumberOrAlphanumericAddress(msg.FromAddress) )
			{
				createValidOriginator(msg);
			}
		}

		public static void createValidOriginator(OzMessage msg)
		{
			// For an address such as "john@host", the part before '@' ("john") is kept if it is
			// valid. Anything else falls back to "000000".
			if (msg.FromAddress.Contains("@"))
			{
				int at = msg.FromAddress.IndexOf("@");
				msg.FromAddress = msg.FromAddress.Substring(0, at);
				if (isValidTelephoneNumberOrAlphanumericAddress(msg.FromAddress))
					return;
			}

			msg.FromAddress = "000000";
		}


		public static bool isValidTelephoneNumberOrAlphanumericAddress(string originator)
		{
			if (CyneTraStrings.isPhoneNumber(originator))
				return true;

			if (isValidAlphanumericAddress(originator))
				return true;

			return false;
		}

		public static bool isValidAlphanumericAddress(string originator)
		{
			// Only ASCII letters and digits match. Together with the length check, that allows 1
			// to 11 characters. The empty string does not match the pattern.
			Regex valid_alphanumeric_pattern = new Regex("^[a-zA-Z0-9]+$");
			if (valid_alphanumeric_pattern.IsMatch(originator) == false)
				return false;

			if (originator.Length > 11)
				return false;

			return true;
		}

		#region Config
		private void Protocol_OnSubmitSuccessfulPartially(object sender, OzPDUPartialTransferEventArgs e)
		{
			OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
			string pref = getPreferredReference(task);
			OzRouterDeliveryReport.Instance.CreateEntry(this, task, e.TransferReferenceID, pref);
			// Reference IDs of partially submitted parts are kept so that delivery reports
			// arriving before the whole submit completes can be held back.
			lock ( partialSubmitReferences ) partialSubmitReferences.Add(e.TransferReferenceID);
		}

		private string getPreferredReference(OzMessageDeliveryTask task)
		{
			// "SubmitProgress" counts parts processed so far. For example, with a stored 2, this
			// call reads "PduSubmitReference_3" and stores 3. A missing tag counts as 0, and a
			// non-numeric value makes int.Parse throw.
			string existing_index = task.Message.Tags.GetTag("SubmitProgress");
			if ( String.IsNullOrEmpty(existing_index) ) existing_index = "0";
			int index = int.Parse(existing_index);
			++index;
			string pref = "PduSubmitReference_" + index;
			string result = task.Message.Tags.GetTag(pref);
			task.Message.Tags.AddTag("SubmitProgress", index.ToString());
			return result;
		}

		private void processDeliveryReport(OzMessage msg)
		{
			// Without "SubmitReference" the report cannot be matched to a submitted part and is
			// dropped.
			if ( !msg.Tags.ContainsTag("SubmitReference") )
			{
				OzLogger.Log(LogSource, LogLevel.Warning, 
					"This delivery report does not contain a valid submit reference. Cannot identify corresponding message." + msg);
				return;
			}
			if ( Config.CanLogMessageDetails )
				OzLogger.Log(LogSource, LogLevel.Debug, 
					"Delivery report received. " + msg);

			string id = msg.Tags.GetTag("SubmitReference");
			OzDeliveryReport report = new OzDeliveryReport();
			report.FromTags(msg.Tags.GetTagsCopy());

			// Reports for a part whose message is still being submitted are queued. All others are
			// routed at once.
			bool found = false;
			lock ( partialSubmitReferences ) 
			{
				if ( partialSubmitReferences.Contains(id) )
					found = true;
			}
			if ( !found )
			{
				OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, report);
				return;
			}
			lock ( partialSubmitReports ) partialSubmitReports.Add(report);
		}

		private void releasePartialSubmitReports()
		{
			// Both lists are locked in the same order as processDeliveryReport takes them,
			// references first, so no report is added between clearing and flushing.
			lock ( partialSubmitReferences ) 
			{
				partialSubmitReferences.Clear();
				lock ( partialSubmitReports ) 
				{
					foreach ( OzDeliveryReport report in partialSubmitReports )
						OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, report);
					partialSubmitReports.Clear();
				}
			}
		}

		#endregion Config
		public OzConf_C_SMSClient Conf_C_SMSClient
		{
			get {return Config as OzConf_C_SMSClient;}
		}
		/// <summary>
		/// Creates a default configuration for a new instance. This is called upon runtime and design time initializations.
		/// Running as a server, the configuration settings should be default, after calling this function.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			Config = new OzConf_C_SMSClient();
		}
		protected override bool IsLogToFile()
		{
			return true;
		}

		public override bool IsToAddressRequired()
		{
			return true;
		}

		public override OzDeliveryReportMethod IsDeliveryReportRequested()
		{
			return OzDeliveryReportMethod.ReportOnly;
		}

		/// <summary>
		/// Maximum time in secs, allowed for a submit process to be completed.
		/// If greater than 0, components monitoring submit success
		/// will wait this much time for a submit success event. On a timeout
		/// they will handle the submit process as failed.
		/// </summary>
		public override int SubmitTimeoutInSec()
		{
			return 25;
		}

		private void Protocol_OnDataReceived(object sender,OzPDUTransferEventArgs e)
		{
			// The connection has received a PDU from the SMSC.
			// Delivery reports are processed on the report thread,
			// otherwise give it forward to dispatching interface for further process
			OzMessage msg = e.PDU as OzMessage;
			// Delivery reports go to the report thread, synchronously. Every other PDU is treated
			// as an incoming message.
			if ( msg.Tags.ContainsTag("DeliveryReport") )
			{
				RunOnReportThreadSync("OzC_SMSClient/Protocol_OnDataReceived", delegate { processDeliveryReport(msg); });
				return;
			}
			OutToEngine(msg);
		}

		/// <summary>
		/// Open the physical connection of the species
		/// Components connecting to external services,
		/// fully define this function
		/// </summary>
		protected sealed override void PerformConnect()
		{
			// The window is reset before the subclass connects, so the messaging power has the
			// current size from the first submit.
			resetWindow();
			OzFeatureSMS.LogMPMLimit(LogSource);
			PerformConnect2();
		}
		protected virtual void PerformConnect2()
		{
		}

		/// <summary>
		/// Close the physical connection of the species
		/// Components connecting to external services,
		/// fully define this function
		/// </summary>
		protected override void PerformDisconnect()
		{
		}

		/// <summary>
		/// Handling the messages going to the telephone number of the Ozeki SMS Client.
		/// </summary>
		public sealed override OzProcResult In(OzMessageDeliveryTask task)
		{
			OzMessage msg = task.Message;
			// Empty text is rejected with a submit report before any other checks.
			if ( string.IsNullOrEmpty(msg.Text) )
			{
				string msg2 = "The message text is empty. Message dropped. " + msg;
				OzLogger.Log(LogSource, LogLevel.Information, msg2);
				task.Message.AddSubmitReport(new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "", msg2));
				return OzProcResult.FAIL;
			}

			// This runs before the system-message check, so system messages are subject to it too.
			ReplaceToTrialMessage(task);
			
			// System messages report success without being submitted.
			if( msg.IsSystemMessage() )
				return OzProcResult.Success;
			// A "Signature" tag (e.g. the Bulk Messenger's) ends the text, as the e-mail client
			// appends it to the body; taken off once appended, so a resubmit does not repeat it.
			string signature = msg.Tags.GetTag("Signature");
			if ( !string.IsNullOrEmpty(signature) )
			{
				msg.Text += "\n" + signature;
				msg.Tags.RemoveTag("Signature");
			}
			updateOriginator(msg);
			string address = CyneTraStrings.Trim(msg.ToAddress);

			// The recipient is checked after the sender update. A non-phone address gets one
			// conversion attempt, such as removing an email domain.
			if ( ! CyneTraStrings.isPhoneNumber(address) )
			{
				// The 'to' address seems not to be a valid phone number
				// try to convert a raw email address to phone number

				string phone;
				if ( ! tryToConvertAddressToPhoneNumber(address, out phone) )
				{
					string explanation = "Recipient '"+address+"' is not a valid phone number.";
					OzLogger.Log(LogSource, LogLevel.Information, explanation + " " + msg);
					task.Message.AddSubmitReport(new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "", explanation));
					return OzProcResult.FAIL; // the raw address could not be converted to a phone number
				}

				string msg2 = "Recipient address is converted from '"+address+"' to '"+phone+"' to make it suitable for SMS messaging.";
				OzLogger.Log(LogSource, LogLevel.Information, msg2);
				task.Message.AddToDeliveryHistory(msg2);
				task.Message.ToAddress = phone;
			}

			// This checks the trimmed original address, not the converted one.
			if ( string.IsNullOrEmpty(address) )
			{
				string msg2 = "Could not find a valid recipient for SMS messaging in message.";
				OzLogger.Log(LogSource, LogLevel.Information, msg2 + msg);
				task.Message.AddSubmitReport(new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "", msg2));
				return OzProcResult.FAIL;
			}

			return Submit(task);
		}

		private bool tryToConvertAddressToPhoneNumber(string address, out string converted)
		{
			// try to remove email domain address
			int at = address.IndexOf("@");
			// Everything from the first '@' on is dropped. For example, "+3612345@mail" gives
			// "+3612345".
			if ( at > -1 )
			{
				converted = address.Substring(0, at);
			}
			else converted = address;

			converted = converted.Trim();
			return CyneTraStrings.isPhoneNumber(converted);
		}

		private void resetWindow()
		{
			WindowSize = GetWindowSize();
			PowerHost.GetPower<OzPowerMessaging>().WindowSize = WindowSize;
		}

		protected virtual int GetWindowSize()
		{
			return 1;
		}

		public override bool IsImplementationBusy()
		{
			// the client submits messages to the remote SMSC, so the type of the supported connection is
			// OzConnectionType.Client. This type of connections TERMINATE SMS messages,
			// that means endpoints of the SMS routing, so there will be no more dispatching activity (only if
			// the connection receives a defective SMS).
			// Therefore the buzy state has no sense for a client. The base class has a false implementation for this case,
			// so this method is overridden for this class to simplify the implementation.
			return false;
		}

		/// <summary>
		/// Submits the message through the protocol stack.
		/// </summary>
		protected OzProcResult Submit(OzMessageDeliveryTask task)
		{
			string reference;

			// The field is copied to a local because disconnect can clear it at any time. A null
			// stack fails the submit.
			OzProtocolStack stack = ProtocolStack;
			if ( stack==null )
				return OzProcResult.FAIL;
			return stack.SendData(task, out reference);
		}
//------------------------------------------------------------------------------
		private void Protocol_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
		{
			// The connection has successfully submitted a PDU to the SMSC,
			// so report to the Msg method.
			SubmitSuccessFull(e);
			if ( e.PDU != null )
				CallOnSMSSubmitSuccessful(e);
		}
		protected void SubmitSuccessFull(OzPDUTransferEventArgs e)
		{
			// A success with no transfer reference is ignored and is not reported to Msg.
			if ( String.IsNullOrEmpty(e.TransferReferenceID) ) 
				return;
			if ( e.PDU != null )
			{
				OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
				Msg.ReportSubmitAccepted(task, task.Message.SubmitReport);
				// A full submit success flushes every held partial report to the router and clears
				// the reference list.
				releasePartialSubmitReports();
			}
		}
//------------------------------------------------------------------------------
		private void Protocol_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
		{
			// The connection failed to submit a PDU to the SMSC,
			// so report to the Msg method.
			SubmitFailed(e);
			if ( e.PDU != null )
				CallOnSMSSubmitFailed(e);
		}
		protected void SubmitFailed(OzPDUTransferEventArgs e)
		{
			if ( e.PDU != null )
			{
				OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
				Msg.ReportSubmitRejected(task, task.Message.SubmitReport);
			}
		}
		#endregion
		/// <summary>
		/// Default Constructor. Needs to be public.
		/// Can be used before initializing the instance through OzOODesigner or OzOODataSerializer.
		/// </summary>
		public OzC_SMSClient()
		{
			
		}
		#region Init

		/// <summary>
		/// The component need initializations, after beeing loaded or created.
		/// Called by the Init method upon the beginning of the synchronized execution
		/// of the method.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			// Both lists are created here, before any event can use them. The partial handlers and
			// report processing depend on them being non-null.
			partialSubmitReferences = new List<string>();
			partialSubmitReports = new List<OzDeliveryReport>();
			PerformInitLoadedOrCreated2(createAction);
		}
		protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
		}
		#region Disposing

		protected override void SafeDispose()
		{
			base.SafeDispose();
		}
		#endregion Disposing
		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

		protected void subscribeEvents()
		{
			// All handlers attach to the top layer, which is the segmentation layer in the SMPP
			// client. unsubscribeEvents must detach the same set.
			ProtocolStack.LayerTop.OnConnected += this.Protocol_OnConnected;
			ProtocolStack.LayerTop.OnDisconnected += this.Protocol_OnDisconnected;
			ProtocolStack.LayerTop.OnDataReceived += this.Protocol_OnDataReceived;
			ProtocolStack.LayerTop.OnSubmitSuccessful += this.Protocol_OnSubmitSuccessful;
			ProtocolStack.LayerTop.OnSubmitFailed += this.Protocol_OnSubmitFailed;
			ProtocolStack.LayerTop.OnSubmitSuccessfulPartially += this.Protocol_OnSubmitSuccessfulPartially;
			subscribeEvents2();
		}
		protected virtual void subscribeEvents2()
		{
		}

		protected void unsubscribeEvents()
		{
			ProtocolStack.LayerTop.OnConnected -= this.Protocol_OnConnected;
			ProtocolStack.LayerTop.OnDisconnected -= this.Protocol_OnDisconnected;
			ProtocolStack.LayerTop.OnDataReceived -= this.Protocol_OnDataReceived;
			ProtocolStack.LayerTop.OnSubmitSuccessful -= this.Protocol_OnSubmitSuccessful;
			ProtocolStack.LayerTop.OnSubmitFailed -= this.Protocol_OnSubmitFailed;
			ProtocolStack.LayerTop.OnSubmitSuccessfulPartially -= this.Protocol_OnSubmitSuccessfulPartially;
			unsubscribeEvents2();
		}
		protected virtual void unsubscribeEvents2()
		{
		}

		#endregion Init

		private void Protocol_OnDisconnected(object sender, OzConnEventArgs e)
		{
			base.CallOnDisconnected();
		}

		private void Protocol_OnConnected(object sender, OzConnEventArgs e)
		{
			base.CallOnConnected();
		}
	}
	#region OzGPC_ProtocolTester class
	public class OzGPC_ProtocolTester : OzGPC_List
	{
		#region Private fields (6)

		private OzGPC_TextArea InPDU;
		private OzGPC_Button InPDU_Submit;
		private OzGPC_TextArea OutPDU;
		private OzGPC_Button OutPDU_Submit;
		OzC_SMSClient Client;
		#endregion Private fields

		public OzGPC_ProtocolTester(OzC_SMSClient client)
			: base()
		{
			Client = client;
			this.Add<OzGPC_SectionTitle>(new OzGPC_SectionTitle("Simulate incoming data", "Receive data coming from the network"));
			InPDU = new OzGPC_TextArea();
			Add(InPDU);
			InPDU_Submit = new OzGPC_Button("Submit");
			InPDU_Submit.JS.OnClick += this.InPDU_Submit_OnClick;
			Add(InPDU_Submit);

			Add<OzGPC_SectionTitle>(new OzGPC_SectionTitle("Simulate outgoing data", "Send data to the network"));
			OutPDU = new OzGPC_TextArea();
			Add(OutPDU);
			OutPDU_Submit = new OzGPC_Button("Submit");
			OutPDU_Submit.JS.OnClick += this.OutPDU_Submit_OnClick;
			Add(OutPDU_Submit);
		}

		private void InPDU_Submit_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			string inpdu = InPDU.Value;
			// Injection does nothing when the client exposes no layer. The base client returns
			// null.
			OzP layer = Client.Tester_GetProtocolLayerForPduInject();
			if ( layer == null )
			{
				return;
			}
			OzPDUString pdu = new OzPDUString(inpdu);
			pdu = Client.Tester_PreparePduBeforeInject(pdu);
			// The text is passed up as if it came from the network and goes through the normal
			// receive handlers.
			layer.CallOnDataReceived(pdu);
		} 
		private void OutPDU_Submit_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			string outpdu = OutPDU.Value;

			OzP layer = Client.Tester_GetProtocolLayerForPduInject();
			if ( layer == null )
			{
				return;
			}
			OzPDUString pdu = new OzPDUString(outpdu);
			pdu = Client.Tester_PreparePduBeforeInject(pdu);
			layer.SendData(pdu);
		} 
	}
	#endregion OzGPC_ProtocolTester class
}
