/*
 * Defines the IMAP network service that users can configure. It builds a protocol stack with a TCP
 * server at the bottom, a layer that splits the byte stream at LF, and the IMAP session layer on
 * top, which gets its settings from the service's IMAP configuration. It creates IMAP user
 * accounts for client users and defaults to port 143, the standard IMAP port.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Imap service", ShortName = "Imap")]
    [OzA_Description("The Imap service allows you to download your messages as if they were E-mail messages on an e-mail server.")]
    [OzA_Icon("oz-smsservice-imap-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your Imap servie. This service allows your e-mail clients to download messages.")]
    [DataContract(Name = "OzSrv_Email_Imap", Namespace = OzNameSpaces.Ozeki)]
    public class OzSrv_Email_Imap : OzSrv_NetworkBase
    {
        /// <summary>
        /// Holds the top layer of the stack built in CreateProtocolStack; it is null before that
        /// runs.
        /// </summary>
        public OzP ImapServer; //not serialized, used internally

        public const String DefaultUserName = "ImapServer";

        [DataMember]
        [OzA_NiceTypeName("E-mail Imap server config")]

        [OzA_Form("E-mail server")]
        public OzConf_P_EmailImapServer Conf_P_EmailImapServer { get; set; }

        protected override void CreateProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // The TCP server listens on the port from the service's network settings.
            OzConf_P_Server tcpServerConfig = OzP_TCPServer.CreateConfig("Imap Server", Conf_Srv_NetworkService.Port, "TCP Server", true);
           
            OzP tcpBottom = ProtocolStack.Push(typeof(OzP_TCPServer), tcpServerConfig);
            tcpServerConfig.CanLogCommunication = true;
            tcpBottom.LogFormatter = new OzLogFormatter_PlainText();

            // Incoming bytes are cut into one PDU per LF, so the IMAP layer receives one line at a
            // time.
            OzConf_P_EtxBytes config_bytes = new OzConf_P_EtxBytes(OzControlCode.LF);
            ProtocolStack.Push(typeof(OzP_EtxPduExtractorBytes), config_bytes);

            //In comes an Imap login string from below, and we should be able to authenticate that message and forward it to above.
            ImapServer = ProtocolStack.Push(typeof(OzP_EmailImapServer), Conf_P_EmailImapServer);
            ProtocolStack.LogSource = LogSource;
        }

        protected override OzC_NetworkUserBase createNetworkClientUser(String userName)
        {
            // A null or empty user name gives no user.
            if (String.IsNullOrEmpty(userName))
            {
                return null;
            }
            return new OzC_NetworkUser_ImapServer(userName);
        }

        protected override Type GetSupportedNetworkUserType()
        {
            return typeof(OzC_NetworkUser_ImapServer);
        }

        public OzSrv_Email_Imap()
        {
            Init();
        }

        private void Init()
        {
            // The constructor sets a default of port 143 and a new IMAP configuration with the
            // defaults described above.
            Conf_Srv_NetworkService.Port = 143;

            Conf_P_EmailImapServer = new OzConf_P_EmailImapServer();
        }

    }

}
