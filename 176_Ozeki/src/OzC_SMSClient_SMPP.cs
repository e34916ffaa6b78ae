/*
 * Connects to an SMSC over SMPP by building a layered protocol stack when a connection opens and
 * tearing it down when it closes. The base class's PerformConnect first sets the send window from
 * GetWindowSize and then calls PerformConnect2, which builds the stack, subscribes the base
 * handlers to its top layer and connects. PerformDisconnect switches off the SMPP layer's
 * keep-connection setting before disconnecting, then unsubscribes and disposes the stack. The
 * class also supplies a help page and an extra PDU decoder tab, and a tab control combines the SMS
 * send test with raw network data injection.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
namespace Ozeki
{
//------------------------------------------------------------------------------
	/// <summary>
	/// <strong>SMPP client</strong>: SMPP (Short Message Peer to Peer) is a network
	/// protocol designed for the exchange of SMS messages between a Short Message
	/// Service Center (SMSC) and a client, such as Ozeki SMS Gateway.
	/// </summary>
	[OzA_NiceTypeName("SMPP client", ShortName = "SMPP client")]
	[OzA_Icon("OzSMSClient_SMPP.svg", Mini16x16 = "RadioTower_top_menu.svg")]
	[DataContract(Name = "OzC_SMSClient_SMPP", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the SMPP SMS client connection details to use, when sending SMS messages.",
		GroupBoxWidth = "500px")]
	[OzA_Description(
"The SMPP (Short Message Peer to Peer) protocol " +
"can be used to connect your PC directly to the " +
"Short Message Service Center (SMSC) of the service provider.",
DescriptionTitle="IP SMS connections (SMS)", Order = -990)]
	[KnownType(typeof(OzConf_C_SMSClient_SMPP))]
	public class OzC_SMSClient_SMPP : OzC_SMSClientSSL, IOzPHost, IOzSMSNetConnection, IOzMonitored
	{
		#region Constructor (1)
		public OzC_SMSClient_SMPP()
		{
		}
		#endregion Constructor
		#region Public (35)
		/// <summary>
		/// Returns the stack's top layer, or null while no stack exists, i.e. before the first
		/// connect or after a disconnect.
		/// </summary>
		public OzP CurrentP()
		{
			if ( ProtocolStack==null )
				return null;
			return ProtocolStack.TopLayer;
		}
		/// <summary>
		/// Takes a ready configuration instead of building the default one.
		/// </summary>
		public OzC_SMSClient_SMPP(OzConf_C_SMSClient_SMPP config)
		{
			Config = config;
		}
		public override string SubmitReferencePrefix()
		{
			return "";
		}
		[OzA_Details_ControlTable("Connect to", Section="Connection")]
		public string Host
		{
			get
			{
				// Shows the endpoint as "host:port", e.g. "smsc.local:9550" with the default port.
				return Conf_C_SMSClient_SMPP.TcpClientConfig.RemoteHost + ":" +
					Conf_C_SMSClient_SMPP.TcpClientConfig.RemotePort.ToString();
			}
		}
		[OzA_Details_ControlTable("Login", Section="Connection")]
		public string SystemID
		{
			get {
					return Conf_C_SMSClient_SMPP.SmppClientConfig.Username;
			}
		}
		public OzConf_C_SMSClient_SMPP Conf_C_SMSClient_SMPP
		{
			get {return (OzConf_C_SMSClient_SMPP)Config;}
		}
		protected override void CreateDefaultConfig()
		{
			// The SMPP logging flag set here is overwritten when the stack is built, from the
			// component's CanLogCommunication, which is set to false below.
			OzConf_C_SMSClient_SMPP new_conf = new OzConf_C_SMSClient_SMPP();
			new_conf.TelephoneNumber = "+0000000";
			new_conf.TcpClientConfig.CanLogCommunication = false;
			new_conf.SmppClientConfig.CanLogCommunication = true;
			new_conf.TcpClientConfig.RemotePort = 9550;
			new_conf.SegmentationConfig.Charset = new OzConf_SmppClientCharset();
			Config = new_conf;
			CanLogCommunication = false;
		}
		public override OzPersistanceType IsPersistent()
		{
			// OzPersistanceType.Memory is returned for this component.
			return OzPersistanceType.Memory;
		}
		public override OzConnectionMode ConnectionMode
		{
			get
			{
				return OzConnectionMode.Client;
			}
		}
		public override string ConfigDescription
		{
			get
			{
				return Conf_C_SMSClient_SMPP.TcpClientConfig.RemoteHost + ":" +
					Conf_C_SMSClient_SMPP.TcpClientConfig.RemotePort.ToString();
			}
		}
		public override OzDeliveryReportMethod IsDeliveryReportRequested()
		{
			// No delivery reports are asked for unless the SMPP settings request them; otherwise
			// only reports are requested.
			if ( !Conf_C_SMSClient_SMPP.SmppClientConfig.DeliveryReportRequest )
				return OzDeliveryReportMethod.None;
			return OzDeliveryReportMethod.ReportOnly;
		}
		protected override int GetWindowSize()
		{
			// Keeps the window between 1 and 50: a configured 0 gives 1 and 80 gives 50.
			int sz = Conf_C_SMSClient_SMPP.SmppClientConfig.WindowSize;
			if ( sz<1)
				sz=1;
			if ( sz>50 )
				sz=50;
			return sz;
		}
		protected override void PerformConnect2()
		{
			// The stack is built fresh on each connect, and the segmentation ID is set before
			// Connect so the segmentation layer carries this component's ID.
			createProtocolStack();
			Conf_C_SMSClient_SMPP.SegmentationConfig.ID = ID;
			ProtocolStack.Connect();
		}
		private void createProtocolStack()
		{
			// Layers are pushed from the bottom up: TCP, optional SSL, PDU extraction, SMPP, then
			// segmentation on top, which becomes LayerTop for the event subscriptions.
			ProtocolStack = new OzProtocolStack();
			// Set before the push, so the TCP layer is created with its own receiver thread.
			Conf_C_SMSClient_SMPP.TcpClientConfig.IsIndependentReceiverThread = true;
			ProtocolStack.Push(typeof(OzP_TCPClient), Conf_C_SMSClient_SMPP.TcpClientConfig);
			
			// The SSL layer has to sit between TCP and the PDU extractor, so it is added right
			// after the TCP layer.
			if (UseSSL)
				InitSSLProtocolLayer();
			
			
			ProtocolStack.Push(typeof(Ozeki.Smpp.OzP_SmppPduExtractor), new OzConf_P("ETX transport"));
			// The component's logging flags are copied into the SMPP settings before the SMPP
			// layer is created from them.
			Conf_C_SMSClient_SMPP.SmppClientConfig.CanLogCommunication = CanLogCommunication;
			Conf_C_SMSClient_SMPP.SmppClientConfig.CanLogMessages = Config.CanLogMessagingEvents;
			// Push returns the created layer; the SMPP layer is cast to its keep-alive base so its
			// connection-keeping timer can be switched on.
			OzP_KeepAlive smpp = ( OzP_KeepAlive) ProtocolStack.Push(typeof(Ozeki.Smpp.OzP_Smpp ), Conf_C_SMSClient_SMPP.SmppClientConfig);
			smpp.ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = true;
			ProtocolStack.Push(typeof(OzP_SAR), Conf_C_SMSClient_SMPP.SegmentationConfig);
			
			// transfer segmentation charset to SMPP client config
			Conf_C_SMSClient_SMPP.SmppClientConfig.Charset = Conf_C_SMSClient_SMPP.SegmentationConfig.Charset as OzConf_SmppClientCharset;
			ProtocolStack.LogSource = LogSource;
			
			ProtocolStack.ID = ID;
			
			// Must come after every push, since it wires handlers to the top layer of the finished
			// stack.
			subscribeEvents();
		}
		protected override void PerformDisconnect()
		{
			if ( ProtocolStack==null )
				return;
			// Keep-connection is disabled first so the SMPP layer does not hold the link open
			// while it is being shut down.
			OzP_KeepAlive smpp = ( OzP_KeepAlive) ProtocolStack.Find(typeof(Ozeki.Smpp.OzP_Smpp ));
			smpp.ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = false;
			ProtocolStack.Disconnect();
			disposeProtocolStack();
		}
		private void disposeProtocolStack()
		{
			if ( ProtocolStack==null )
				return;
			// Handlers are removed before the stack is disposed, so teardown raises no connect or
			// submit events into this component. Nulling the field afterwards makes CurrentP
			// return null and makes base Submit fail.
			unsubscribeEvents();
			ProtocolStack.Disconnect();
			ProtocolStack.Dispose();
			ProtocolStack = null;
		}
		[OzA_Form("Help",
			Type = typeof(OzGPC_Container),
			Label = "",
			Order = 1001,
			CSSStyle = "width: 100%; max-width:407px;",
			TabPage = "Help"
		)]
		public OzGPC Help
		{
			get {return GetHelpGPC();}
		}
		public override OzGPC GetHelpGPC()
		{
			// Target of the step 1 download link.
			string DownloadURL = "http://www.vendor.example/index.php?ow_page_number=1017&download_product_id=11";

			// Builds the help page as a list of step labels, each followed by its screenshots, all
			// capped to a maximum width.
			OzGPC_List result = new OzGPC_List();
			result.CSS.Box.MaxWidth = "700px";
			result.CSSUpdate();

			OzGPC_Label FormTitleLabel = new OzGPC_Label("Connecting to the Ozeki SMPP SMS Gateway", true);
			OzGPC_Label DescriptionLabel = new OzGPC_Label(@"For detailed information on how to connect to an Android Ozeki SMPP SMS Gateway, please visit the following link: <a href='http://www.vendor.example/index.php?owpn=1641' target=_blank >Online help</a>");

			OzGPC_Label lbl_step1 = new OzGPC_Label("STEP 1: <a href='"+DownloadURL+"' target=_blank>Download Ozeki SMPP SMS Gateway</a>", "16px", true);
			OzGPC_Image qr = new OzGPC_Image("DownloadQRCode.svg");

			OzGPC_Label lbl_step2 = new OzGPC_Label("STEP 2: Click download link on your Android phone", "16px", true);
			OzGPC_Image smsapk = new OzGPC_Image("DownloadSMSAPK.png");

			OzGPC_Label lbl_step3 = new OzGPC_Label("STEP 3: Install it", "16px", true);
			OzGPC_Image nwladrfetch = new OzGPC_Image("DownloadCompleted.png");
			OzGPC_Image intallapk = new OzGPC_Image("InstallAPK.png");

			OzGPC_Label lbl_step4 = new OzGPC_Label("STEP 4: Open it", "16px", true);
			OzGPC_Image opensms = new OzGPC_Image("Open.png");

			OzGPC_Label lbl_step5 = new OzGPC_Label("STEP 5: Read SMPP gateway info", "16px", true);
			OzGPC_Image readinfo = new OzGPC_Image("ReadInfo.png");

			OzGPC_Label lbl_step6 = new OzGPC_Label("STEP 6: Scroll up and register gateway info", "16px", true);
			OzGPC_Image wifiadrtap = new OzGPC_Image("SNMPP_CONFIG.png");

			// The QR code gets a fixed width and is centred; the other images only get the shared
			// style from setImageCss.
			qr.CSS.Box.Width = "300px";
			qr.CSS.Box.Height = "auto";
			qr.CSS.Border.Border = "1px solid #cecece";
			qr.CSS.Box.Margin = "15px auto";
			qr.CSSUpdate();
			setImageCss(smsapk);
			setImageCss(nwladrfetch);
			setImageCss(intallapk);
			setImageCss(opensms);
			setImageCss(readinfo);
			setImageCss(wifiadrtap);

			wifiadrtap.CSS.Box.MarginBottom = "12px";
			wifiadrtap.CSSUpdate();


			result.Add(FormTitleLabel);
			result.Add(DescriptionLabel);
			result.Add(lbl_step1);
			result.Add(qr);
			result.Add(lbl_step2);
			result.Add(smsapk);
			result.Add(lbl_step3);
			result.Add(nwladrfetch);
			result.Add(intallapk);
			result.Add(lbl_step4);
			result.Add(opensms);
			result.Add(lbl_step5);
			result.Add(readinfo);
			result.Add(lbl_step6);
			result.Add(wifiadrtap);
			return result;
		}
		private void setImageCss(OzGPC gPC)
		{
			// Limits an image to its container's width and draws a light border; CSSUpdate applies
			// the changes.
			gPC.CSS.Box.MaxWidth = "100%";
			gPC.CSS.Border.Border = "1px solid #cecece";
			gPC.CSSUpdate();
		}
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			// Keeps the base tabs and appends a PDU decoder tab.
			List<OzProvidedTabPage> tabs = base.GetTabs(r);
			OzGPC gpc = new OzGPC_Smpp_Test_PduDecoder();
			tabs.Add(new OzProvidedTabPage("PDU Decoder", gpc, "SuperNode_top_menu.png", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false));
			return tabs;
		}
		#endregion Public
	}
	#region OzGPC_IpSmsClientTester class
	/// <summary>
	/// The gui component uses the OzGPC_TabControl, which stores a set of OzGPC_TabItem objects.
	/// </summary>
	public class OzGPC_IpSmsClientTester : OzGPC_TabControl
	{
		#region Private fields (6)

		private OzGPC_TextArea InPDU;
		private OzGPC_Button InPDU_Submit;
		private OzGPC_TextArea OutPDU;
		private OzGPC_Button OutPDU_Submit;
		#endregion Private fields
		/// <summary>
		/// Puts the SMS send test and the protocol tester, which injects raw PDUs into the client's
		/// stack, on two tabs for the same client.
		/// </summary>
		public OzGPC_IpSmsClientTester(OzC_SMSClient client):base()
		{
			OzGPC_SMS_Test ExtTestGPC = new OzGPC_SMS_Test(client);
			OzGPC_TabItem tab2 = new OzGPC_TabItem("Test SMS sending", ExtTestGPC);
			AddTab(tab2);
			// add test tab page
			OzGPC_ProtocolTester protocol_test_gui = new OzGPC_ProtocolTester(client);
			OzGPC_TabItem tab3 = new OzGPC_TabItem("Test network data", protocol_test_gui);
			AddTab(tab3);
		}
	}
	#endregion OzGPC_IpSmsClientTester class
}
