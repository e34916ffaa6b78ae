/*
 * Defines the POP3 service, a network service whose protocol stack is a TCP server at the bottom,
 * a byte PDU extractor in the middle and the POP3 server layer on top. The constructor sets port
 * 110 and a new POP3 layer config, which CreateProtocolStack later hands to the POP3 layer. The
 * client users it creates are POP3 user accounts named after the given user name.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzSrv_Email_POP3", Namespace = "Ozeki")]
    [OzA_NiceTypeName("POP3 service", ShortName = "POP3")]
    [OzA_Description("The POP3 service allows you to download your messages as if they were E-mail messages on an e-mail server.")]
    [OzA_Icon("oz-smsservice-pop3-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your POP3 service. This service allows your e-mail clients to download messages.")]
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

        protected override void CreateProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // The order of the Push calls sets the layering from the bottom up; the TCP layer logs
            // its traffic through a plain-text formatter.
            OzConf_P_Server conf = OzP_TCPServer.CreateConfig("POP3 Server", Conf_Srv_NetworkService.Port, "TCP Server", true);
            OzP ozP = ProtocolStack.Push(typeof(OzP_TCPServer), conf);
            conf.CanLogCommunication = true;
            ozP.LogFormatter = new OzLogFormatter_PlainText();

            OzConf_P_EtxBytes newConfig = new OzConf_P_EtxBytes(10);
            ProtocolStack.Push(typeof(OzP_EtxPduExtractorBytes), newConfig);
            // The pushed POP3 layer is kept in Pop3Server and receives Conf_P_EmailPop3Server,
            // which it reads back as ConfigOfEmailPopServer.
            Pop3Server = ProtocolStack.Push(typeof(OzP_EmailPop3Server), Conf_P_EmailPop3Server);
        }

        protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
        {
            // A null or empty name produces no user.
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }
            return new OzC_NetworkUser_Pop3Server(userName);
        }

        protected override Type GetSupportedNetworkUserType()
        {
            return typeof(OzC_NetworkUser_Pop3Server);
        }

        public OzSrv_Email_POP3()
        {
            Init();
        }

        private void Init()
        {
            Conf_Srv_NetworkService.Port = 110;
            Conf_P_EmailPop3Server = new OzConf_P_EmailPop3Server();
        }
    }
}
