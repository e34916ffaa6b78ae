/*
 * A network service that offers POP3, listening on port 110 by default. Its protocol stack is a
 * TCP server, then a framer that cuts the byte stream at line feeds, then the POP3 layer
 * configured by Conf_P_EmailPop3Server. The POP3 layer is kept in Pop3Server. The client user
 * accounts it creates or accepts are POP3 user accounts.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("POP3 service", ShortName = "POP3")]
	[OzA_Description("The POP3 service allows you to download your messages as if they were E-mail messages on an e-mail server.")]
	[OzA_Icon(OzIcon_EmailServer.Pop3Srv)]
	[OzA_FormHeader(DescriptionLabel = "Please configure your POP3 service. This service allows your e-mail clients to download messages.")]
	[DataContract(Name = "OzSrv_Email_POP3", Namespace = "Ozeki")]
	public class OzSrv_Email_POP3 : OzSrv_NetworkBase
	{
		public OzP Pop3Server;

		public const string DefaultUserName = "Pop3Server";

		[DataMember]
		[OzA_NiceTypeName("E-mail POP3 server config")]
		[OzA_Form("E-mail server")]
		public OzConf_P_EmailPop3Server Conf_P_EmailPop3Server
		{
			get;
			set;
		}

		public OzSrv_Email_POP3()
			: base()
		{
			Init();
		}

		private void Init()
		{
			// CreateProtocolStack reads this port when building the TCP server configuration.
			this.Conf_Srv_NetworkService.Port = 110;
			Conf_P_EmailPop3Server = new OzConf_P_EmailPop3Server();
		}


		protected override void CreateProtocolStack()
		{
			this.ProtocolStack = new OzProtocolStack();

			OzConf_P_Server conf_P_Server = OzP_TCPServer.CreateConfig("POP3 Server", this.Conf_Srv_NetworkService.Port, "TCP Server", true);
			OzP p = this.ProtocolStack.Push(typeof(OzP_TCPServer), conf_P_Server);

			// Communication logging is switched on for the TCP layer whatever the user configures,
			// using plain-text formatting.
			conf_P_Server.CanLogCommunication = true;
			p.LogFormatter = new OzLogFormatter_PlainText();

			var confFraming = new OzConf_P_EtxBytes(10); // <LF>
			this.ProtocolStack.Push(typeof(OzP_EtxPduExtractorBytes), confFraming);

			this.Pop3Server = this.ProtocolStack.Push(typeof(OzP_EmailPop3Server), this.Conf_P_EmailPop3Server);
		}

		protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
		{
			// A null or empty name yields no user.
			if (string.IsNullOrEmpty(userName) == true)
			{
				return null;
			}

			return new OzC_NetworkUser_Pop3Server(userName);
		}

		protected override Type GetSupportedNetworkUserType()
		{
			return typeof(OzC_NetworkUser_Pop3Server);
		}
	}
}
