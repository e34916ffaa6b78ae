/*
 * Defines a UCP SMS client connection and the settings it stores. On connect the client builds a
 * layered protocol stack: TCP at the bottom, optional SSL, an OzP_Etx0203 layer, the UCP layer,
 * and segmentation on top. It then connects the stack. On disconnect it switches off the UCP
 * layer's keep-connection flag, disconnects the stack, unsubscribes events, disposes the stack and
 * clears it. The configuration class holds persisted UCP options laid out on form tabs, and fills
 * in defaults only when an instance is newly created, not when one is loaded.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Smpp;

namespace Ozeki
{
	/// <summary>
	/// The TCP settings are a separate DataMember of the client, while the UCP-specific settings
	/// live in Config and are reached through ConfigOfUCPClient.
	/// </summary>
	[OzA_NiceTypeName("UCP client", ShortName="UCP client")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the UCP SMS client connection details to use, when sending SMS messages." , GroupBoxWidth = "500px")]
	[OzA_Icon("OzSMSClient_SMPP.svg", Mini16x16 = "RadioTower_top_menu.svg")]
	[OzA_Description("UCP/EMI (Universal Computer Protocol / External Machine Interface) can be used to connect your PC directly to the Short Message Service Center (SMSC) of the GSM service provider. This way you can send and receive SMS messages over the Internet or a private IP network.", DescriptionTitle = "IP SMS connections (SMS)", Order = -985)]
	[KnownType(typeof(OzConf_C_SMSClient_UCP))]
	[DataContract(Name="OzC_SMSClient_UCP", Namespace="Ozeki")]
	public class OzC_SMSClient_UCP : OzC_SMSClientSSL, IOzSMSNetConnection, IOzMonitored
	{
		/// <summary>
		/// Read-only display value that joins RemoteHost and RemotePort with a colon.
		/// </summary>
		[OzA_Details_ControlTable("Connect to", Section = "Connection")]
		public string Host { get { return TcpClientConfig.RemoteHost + ":" + TcpClientConfig.RemotePort;} }
		/// <summary>
		/// Reads the login name through ConfigOfUCPClient, so it fails in the same way if Config is
		/// not a UCP client configuration.
		/// </summary>
		[OzA_Details_ControlTable("Login", Section = "Connection", Popup="OAdC")]
		public string SystemID { get { return ConfigOfUCPClient.UcpClientConfig.Username; } }

		/// <summary>
		/// Used as the bottom layer's configuration when the stack is built. CreateDefaultConfig
		/// assigns it, and it defaults to port 9570.
		/// </summary>
		[DataMember]
		[OzA_Form("TCPClientConfig", GroupBox = "Connect to server")]
		public OzConf_P_TCPClient TcpClientConfig { get; set; }

		/// <summary>
		/// Direct cast, so an InvalidCastException follows if Config holds any other configuration
		/// type. Every UCP-specific read in this class goes through here.
		/// </summary>
		public OzConf_C_SMSClient_UCP ConfigOfUCPClient { get { return (OzConf_C_SMSClient_UCP)Config; } }

		public OzC_SMSClient_UCP()
		{
		}

		/// <summary>
		/// Only Config is set here, and TcpClientConfig is left untouched.
		/// </summary>
		public OzC_SMSClient_UCP(OzConf_C_SMSClient_UCP config)
		{
			Config = config;
		}

		/// <summary>
		/// Defaults: port 9570, UCP logging on, TCP logging off, and the connection kept open with
		/// a reconnect attempt every 5 seconds. Config is assigned only after the object is fully
		/// filled in.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			OzConf_C_SMSClient_UCP configuration = new OzConf_C_SMSClient_UCP();

			TcpClientConfig = new OzConf_P_TCPClient();
			configuration.UcpClientConfig.CanLogCommunication = true;
			TcpClientConfig.RemotePort = 9570;
			TcpClientConfig.NiceName = "UCP client";
			TcpClientConfig.CanLogCommunication = false;
			configuration.UcpClientConfig.TimerConfig.KeepConnectionEnabled = true;
			configuration.UcpClientConfig.TimerConfig.ReconnectPeriod_Sec = 5;

			Config = configuration;
		}

		/// <summary>
		/// Marks this connection as the dialing side rather than a listener.
		/// </summary>
		public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Client; } }
		#region Send Test SMS Support
		/// <summary>
		/// Get a descriptive short string such as "ucp://127.0.0.1:9570". Shown in client list, GUI and other places.
		/// </summary>
		[OzA_List("Description")]
		public override string ConfigDescription
		{ 
			get 
			{ 
				return "ucp://" + TcpClientConfig.RemoteHost + ":" + TcpClientConfig.RemotePort; 
			} 
		}
		/// <summary>
		/// Returns the first OzP_TCPClient among the transport layers, so injected PDUs enter at
		/// the bottom of the stack. It returns null before the first connect, after a disconnect
		/// (the stack is cleared then), or when no TCP layer is found.
		/// </summary>
		public override OzP Tester_GetProtocolLayerForPduInject()
		{
			if (ProtocolStack == null)
			{
				return null;
			}
			List<OzP> foundInstances = ProtocolStack.TransportLayers.Where(x => x is OzP_TCPClient).ToList();
			if (foundInstances.Count > 0)
			{
				return foundInstances[0];
			}
			return null;
		}
		/// <summary>
		/// Wraps the typed text as raw bytes between STX (0x02) and ETX (0x03). "ABC" becomes 02 41
		/// 42 43 03. Encoding.Default is the platform's default code page, so the bytes for
		/// non-ASCII text depend on the machine.
		/// </summary>
		public override OzPDUString Tester_PreparePduBeforeInject(OzPDUString guiData)
		{
			// STX UCP PDU ETX
			// STX: 0x02
			// ETX: 0x03
			// UCP PDU: Universal Computer Protocol Protocol Data Unit 
			byte[] UCPdata = System.Text.Encoding.Default.GetBytes(guiData.Str);
			byte[] STX = new byte[]{0x02};
			byte[] ETX = new byte[]{0x03};
			return new OzPDUString(CyneTraStrings.ConcatByteArrays(new byte[][] {STX, UCPdata, ETX}));
		}
		#endregion
		/// <summary>
		/// The stack must exist before Connect. The segmentation configuration receives this
		/// client's ID before the stack connects.
		/// </summary>
		protected override void PerformConnect2() { 
			createProtocolStack();
			ConfigOfUCPClient.SegmentationConfig.ID = this.ID;
			ProtocolStack.Connect();
		}
		/// <summary>
		/// Layer order matters: each Push stacks a new layer above the previous one, so the stack
		/// runs TCP, then SSL when enabled, then OzP_Etx0203, then UCP, then segmentation.
		/// </summary>
		private void createProtocolStack() 
		{
			ProtocolStack = new OzProtocolStack();
			ProtocolStack.Push(typeof(OzP_TCPClient), TcpClientConfig); // tcp
			if (UseSSL)
			{
				InitSSLProtocolLayer();
			}

			ProtocolStack.Push(typeof(OzP_Etx0203));
			// The client's current logging choice is copied into the UCP settings before the UCP
			// layer is pushed with them.
			ConfigOfUCPClient.UcpClientConfig.CanLogCommunication = CanLogCommunication;
			// Push returns the created layer. The UCP layer is used through its OzP_KeepAlive type
			// to reach the keep-alive settings.
			OzP_KeepAlive smppProtocolLayerKeepAlive = (OzP_KeepAlive)ProtocolStack.Push(typeof(OzP_Ucp), ConfigOfUCPClient.UcpClientConfig);
			// Keep-connection is forced on here, whatever value the configuration carries.
			// PerformDisconnect turns it back off.
			smppProtocolLayerKeepAlive.ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = true;
			ProtocolStack.Push(typeof(OzP_SAR), ConfigOfUCPClient.SegmentationConfig);
			ProtocolStack.LogSource = this.LogSource;
			ProtocolStack.ID = this.ID;
			// Pairs with unsubscribeEvents in disposeProtocolStack.
			subscribeEvents();
		}
		/// <summary>
		/// Does nothing when no stack exists, for example when disconnect is called twice.
		/// </summary>
		protected override void PerformDisconnect() 
		{
			if (ProtocolStack == null)
			{
				return;
			}
			// Finds the same UCP layer that createProtocolStack pushed and casts it the same way.
			OzP_KeepAlive smppProtocolLayer = (OzP_KeepAlive)ProtocolStack.Find(typeof(OzP_Ucp));
			// Turned off before Disconnect, so the layer's keep-connection setting, which was
			// forced on at build time, is no longer set when the stack closes.
			smppProtocolLayer.ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = false;
			ProtocolStack.Disconnect();
			disposeProtocolStack();
		}
		/// <summary>
		/// Unsubscribes first, then disconnects and disposes. Setting the field to null makes later
		/// disconnect and tester calls return early, and the next connect builds a fresh stack.
		/// </summary>
		private void disposeProtocolStack() 
		{
			if (ProtocolStack == null)
			{
				return;
			}
			unsubscribeEvents();
			ProtocolStack.Disconnect();
			ProtocolStack.Dispose();
			ProtocolStack = null;
		}
	}
	/// <summary>
	/// Persisted UCP client options derived from the server options. Each DataMember property is
	/// serialized, and its OzA_Form attribute places it on a tab and group box of the settings
	/// form.
	/// </summary>
	[DataContract(Name="OzConf_UcpClient", Namespace="Ozeki")]
	[OzA_Icon("OzServiceConfig_icon.svg")]
	[OzA_NiceTypeName("Driver UCP")]
	public class OzConf_UcpClient: OzConf_UcpServer
	{
		[DataMember]
		[OzA_Form("Username", TabPage="General", GroupBox = "Connect to server", After="(OAdC)")]
		public string Username { get; set; }
		[DataMember]
		[OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple),  TabPage="General", GroupBox = "Connect to server", Below = "(To use SSL/TLS click on the Advanced tab)")]
		[OzA_Details_ControlTable( Section="Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))]
		public string Password { get; set; }
		[DataMember]
		[OzA_Form("Use this connection for sending", TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Sending and receiving")]
		public bool UseThisConnectionForSending { get; set; }
		[DataMember]
		[OzA_Form("Use this connection for receiving",  TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Sending and receiving")]
		public bool UseThisConnectionForReceiving { get; set; }
		[DataMember]
		[OzA_Form("Request delivery reports",  TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Sending and receiving")]
		public bool RequestDeliveryReports { get; set; }
		/// <summary>
		/// Kept as text in seconds, and defaults to "60" on creation.
		/// </summary>
		[DataMember]
		[OzA_Form("Submit timeout",  TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Timeout handling", CSSStyle="width: 50px;", After="sec.", Description="If there is no response from the SMS center to confirm acceptance.")]
		public string SubmitTimeout { get; set; }
		/// <summary>
		/// Decides how a message is counted when the submit timeout passes. New configurations
		/// treat it as not sent.
		/// </summary>
		[DataMember]
		[OzA_Form("On timeout consider it",  TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Timeout handling")]
		public OzConf_Ucp_OzTimeOutConsider MessageTimesOut { get; set; }

		[DataMember]
		[OzA_Form("EnableLimitSpeed", Label = "Enable speed limit", TabPage="Advanced", GroupBox="Connection", GroupBoxHidden = true, Description="If your service provider does not support high speed, you can set a limit:")]
		public bool EnableLimitSpeed { get; set; }
		/// <summary>
		/// Shown with "MPM" after it and defaults to 240. It sits next to EnableLimitSpeed, which
		/// is false until set.
		/// </summary>
		[DataMember]
		[OzA_Form("Limit speed to",  TabPage="Advanced", GroupBoxHidden = true, GroupBox = "Connection", CSSStyle="width: 60px;", After="MPM")]
		public int LimitTo { get; set; }
		[DataMember]
		[OzA_Form("RequireLogin", Label = "Server requires login", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Operator-specific settings",  Description="Your SMS service provider might require you<br> to skip the UCP login sequence or to include<br> checksum in the communication PDUs.")]
		public bool ServerRequiresLogin { get; set; }
		/// <summary>
		/// UseLAidInResponses defaults to false. LAid supplies the value shown in the Operation 53
		/// group.
		/// </summary>
		[DataMember]
		[OzA_Form("USELAID", Label = "Use LA_id in responses", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Delivery Notification Operation (53)")]
		public bool UseLAidInResponses { get; set; }
		[DataMember]
		[OzA_Form("LAID", Label = "LA_id", CSSStyle="width: 120px;", TabPage = "Advanced", GroupBox = "Delivery Notification Operation (53)")]
		public string LAid { get; set; }
		[DataMember]
		[OzA_Form("OPID", Label = "OPID for OT60", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Original Protocol Identification", CSSStyle="width: 60px;")]
		public string OPIDforOT60 { get; set; }
		[DataMember]
		[OzA_Form("MMSPAREMPTYREQ", Label = "Always use empty value", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Operator-specific Operation (51)", Description="MMS parameter:")]
		public bool MMSParameterAlwaysUseEmptyValue { get; set; }

		[DataMember]
		[OzA_Form("USEEMPTYNOTIFICATIONADDRESS", Label = "Always use empty value", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Operator-specific Operation (51)", Description="Notification Address:")]
		public bool NotificationAddressAlwaysUseEmptyValue { get; set; }
		[DataMember]
		[OzA_Form("USEDLRONLASTPART", Label = "Only last part required Delivery report", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Operator-specific Operation (51)", Description="At multipart SMS:")]
		public bool OnlyLastPartRequiredDeliveryReport { get; set; }
		/// <summary>
		/// Defaults to "7" on creation.
		/// </summary>
		[DataMember]
		[OzA_Form("SMTIdentification", Label = "Notification Type (NT)", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Delivery reports", CSSStyle="width: 60px;", Description="Use the following Short Message Terminal (SMT) identification in delivery reports and keepalive alerts.")]
		public string SMTIdentification { get; set; }

		[DataMember]
		[OzA_Form("SMTAdC", Label = "SMT Identification", TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Delivery reports", LabelPosition = Ozeki.OzA.LabelPosition.Above)]
		public OzConf_Ucp_SMTIdentification smtid { get; set; }
		/// <summary>
		/// Free text that the form describes as the custom (N)AdC for one of the SMT identification
		/// choices.
		/// </summary>
		[DataMember]
		[OzA_Form("Custom (N)Adc", TabPage = "Advanced", GroupBox = "Delivery reports", Description="In case of selecting 'Use 0539 and custom (N)AdC type' provide custom (N)Adc.", GroupBoxHidden = true, LabelPosition = Ozeki.OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea))]
		public string CustomAdc { get; set; }
		[DataMember]
		[OzA_Form("USEOADCINKEEPALIVE", Label = "Always use OAdC", GroupBoxHidden = true, TabPage = "Advanced", GroupBox = "Delivery reports", Below="Always use OAdC in keepalive message.", BelowType = OzA.BelowType.Total)]
		public bool AlwaysUseOAdCInKeepaliveMessage { get; set; }

		[DataMember]
		[OzA_Form("FORCETEXTMODE", LabelPosition = Ozeki.OzA.LabelPosition.Above, Label = "", After = "Use 'Text' mode in all cases", GroupBoxHidden = true, TabPage = "SMS", GroupBox = "Character encoding")]
		public bool UseTextModeInAllCases { get; set; }
		[DataMember]
		[OzA_Form("PLUSSIGNTOLEADINGZEROS", Label = "", LabelPosition = Ozeki.OzA.LabelPosition.Above, After = "Plus sign (+) to leading zeros (00)", Popup="Convert plus sign (+) to leading zeros (00) in international phone numbers", GroupBoxHidden = true, TabPage = "SMS", GroupBox = "Character encoding")]
		public bool ConvertPlusSignToLeadingZeros { get; set; }

		/// <summary>
		/// Overridden so the flag is serialized and visible on the form. It defaults to true on
		/// creation.
		/// </summary>
		[DataMember]
		[OzA_Form("CanLog", Visibility = OzVisibility.Visible)]
		public override bool CanLogCommunication { get; set; }

		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			base.InitLoadedOrCreated(createAction);
			
			// Loaded instances keep their stored values, and only a newly created instance gets
			// the defaults below.
			if (createAction != OzCreateAction.Created)
			{
				return;
			}
			initCreated();
		}
		/// <summary>
		/// IncludeChecksumInPDU is inherited, not declared here. Boolean options not listed below
		/// keep the value false.
		/// </summary>
		private void initCreated()
		{
			SubmitTimeout = "60";
			MessageTimesOut = OzConf_Ucp_OzTimeOutConsider.NotSent;
			LimitTo = 240;
			SMTIdentification = "7";
			smtid = OzConf_Ucp_SMTIdentification.Empty;
			UseThisConnectionForSending = true;
			UseThisConnectionForReceiving = true;
			RequestDeliveryReports = true;
			ServerRequiresLogin = true;
			IncludeChecksumInPDU = true;
			UseLAidInResponses = false;
			CanLogCommunication = true;
			ConvertPlusSignToLeadingZeros = true;
		}
	}
}
