/*
 * Runs the SMTP network service. It builds a stack of a TCP server (port 25 by default), an
 * optional SSL layer, a line-splitting frame extractor and the SMTP protocol driven by
 * OzConf_P_EmailSmtpServer. Logins are checked by the authentication provider unless the mode is
 * None. In that mode every login succeeds and maps to one default user, which is created when the
 * stack is built.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Net.Mail;
using Ozeki.Gui;

namespace Ozeki
{
	[OzA_NiceTypeName("SMTP service", ShortName = "SMTP")]
	[OzA_Description("The SMTP service allows you to accept connections from other E-mail servers and E-mail clients.")]
	[OzA_Icon("oz-smsservice-smtp-icon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Please configure your SMTP E-mail service. This service allows your e-mail clients and e-mail servers to submit messages as E-mail to Ozeki")]
	[DataContract(Name = "OzSrv_Email_SMTP", Namespace = "Ozeki")]
	public class OzSrv_Email_SMTP : OzSrv_Network
	{
		/// <summary>
		/// Name of the shared user that takes mail when authentication is off or a login has no
		/// user name.
		/// </summary>
		public const string DefaultUserName = "SmtpServer";

		public OzSMTPDeliveryReportHandler SMTPDeliveryReportHandler;
		public OzP SMTPServer;

		protected override void networkServer_OnLoginRequest(object sender, OzEventArgs<OzAuthenticationRequestSynchronized> e)
		{
			var username = e.Item.Request.Username;
			var narc = (OzP)e.Item.Request.StateObject;
			var authP = GetAuthenticationProvider();
			// In SMTP or Ozeki mode the configured provider decides; a null result or any status
			// other than a successful login counts as failure, and the method returns without
			// looking up a client user.
			if (Conf_P_EmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.None)
			{
				OzFeatureAuthentication.Instance.Authenticate(GetAuthenticationProvider(), e.Item);
				if (e.Item.Result == null || e.Item.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
				{
					OzLogger.Log(M.LogSource, LogLevel.Information, "Login failed with username " + e.Item.Request.Username + ". Using authentication provider " + authP.ToString());
					return;
				}
			}
			else
			{
				// With authentication off, this provider object only names the success result and
				// the log line; no credentials are checked.
				authP = new OzAuthenticationProvider();
				authP.Name = "SMTP authnetication disabled";
				var auResult = new OzAuthenticationResult(authP, e.Item.Request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
				e.Item.Result = auResult;
			}
			OzLogger.Log(M.LogSource, LogLevel.Success, "Successful login with username " + e.Item.Request.Username + ". Using authentication provider " + authP.ToString());
			string message;
			// The protocol instance carried in the request's state object is passed with the user
			// name to find this connection's client user.
			findNetworkClientC(username, narc, out message);
		}

		[DataMember]
		[OzA_NiceTypeName("E-mail SMTP server config")]
		[OzA_Form("E-mail server")]
		public OzConf_P_EmailSmtpServer Conf_P_EmailSmtpServer { get; set; }

		[DataMember]
		[OzA_Form("Delivery events", TabPage = "Delivery reports", TabpageMode = OzA_Form.DisplayMode.New)]
		public OzConf_C_EmailSmtpDelivery Conf_C_EmailDelivery { get; set; }

		[DataMember]
		[OzA_Form("Delivery reports", TabPage = "Delivery reports", TabpageMode = OzA_Form.DisplayMode.New)]
		public OzConf_C_EmailClient_ForSMTPServer Conf_C_EmailClient { get; set; }

		public OzSrv_Email_SMTP()
		{
			Conf_Srv_NetworkService.Port = 25;
			Conf_P_EmailSmtpServer = new OzConf_P_EmailSmtpServer();
			Conf_C_EmailClient = new OzConf_C_EmailClient_ForSMTPServer();
		}

		protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
		{
			// In None mode any sent name is replaced; for example, a login as bob uses the
			// SmtpServer user.
			if (string.IsNullOrEmpty(userName) || Conf_P_EmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.None)
				userName = DefaultUserName;
			return new OzC_NetworkUser_SmtpServer(userName);
		}

		protected override Type GetSupportedNetworkUserType()
		{
			return typeof(OzC_NetworkUser_SmtpServer);
		}

		protected override void CreateProtocolStack()
		{
			SMTPDeliveryReportHandler = new OzSMTPDeliveryReportHandler(Conf_C_EmailClient.SMTPServer, Conf_C_EmailClient.StatusReports, LogSource);

			ProtocolStack = new OzProtocolStack();

			var conf_P_Server = OzP_TCPServer.CreateConfig("SMTP Server", Conf_Srv_NetworkService.Port, "TCP Server", true);
			var tcpserverL = ProtocolStack.Push(typeof(OzP_TCPServer), conf_P_Server);
			conf_P_Server.CanLogCommunication = false;
			tcpserverL.LogFormatter = new OzLogFormatter_PlainText();



			// The STARTTLS options are set on the configs before InitSSLProtocolLayer runs, so the
			// SSL layer is built with them in place.
			if (UseSSL)
			{
				//SSL is fairly early in the stack
				if (Conf_P_EmailSmtpServer.SSLConnectionMethod == OzConf_P_EmailSmtpServer.ConnectionSecurity.STARTTLS)
				{
					Conf_P_EmailSmtpServer.STARTTLS = true;
					((OzConf_P_SSL)SSLServerConfig).EnableSimplePassthrough = true;
				}
				InitSSLProtocolLayer();
			}
			else
			{
				// Cleared explicitly because the flag lives on a config object that persists and
				// may still be true from an earlier build with SSL.
				Conf_P_EmailSmtpServer.STARTTLS = false;
			}

			//SMTP is line based protocol
			var conf_P_EX_CRLF = new OzConf_P_EtxBytes((byte)10);
			// Byte 10 is the line feed, so each frame passed up is one line. Logging is on here,
			// while the TCP layer's logging was turned off above.
			conf_P_EX_CRLF.CanLogCommunication = true;

			var exBytesL = ProtocolStack.Push(typeof(OzP_EtxPduExtractorBytes), conf_P_EX_CRLF);
			exBytesL.LogFormatter = new OzLogFormatter_PlainText();

			SMTPServer = ProtocolStack.Push(typeof(OzP_EmailSmtpServer), Conf_P_EmailSmtpServer);
			// Runs after the SMTP layer is pushed; in None mode it makes sure the default user
			// exists before any connection logs in.
			createUnauthenticatedUser();
		}

		void createUnauthenticatedUser()
		{
			if (Conf_P_EmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.None)
				return;
			OzC_NetworkUserBase user;
			FindOrCreateNetworkClientUser(DefaultUserName, out user);
		}
	}

}
