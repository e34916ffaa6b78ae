/*
 * Runs an SMTP listener as a network service. CreateProtocolStack layers a TCP server, an optional
 * SSL layer, a PDU extractor and the SMTP server protocol, in that order. It also creates the
 * delivery-report handler that OzC_NetworkUser_SmtpServer forwards to. Logins are either
 * authenticated through the configured provider or, when authentication is off, accepted and
 * mapped to the single "SmtpServer" user. The constructor sets port 25 and creates the server and
 * client configs.
 */
using System;
using System.Net.Mail;
using Ozeki.Network;

namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    using Ozeki.Mac.Authentication;
    using Ozeki.Network.Email;

    [OzA_NiceTypeName("SMTP service", ShortName = "SMTP")]
    [OzA_Description("The SMTP service allows you to accept connections from other E-mail servers and E-mail clients.")]
    [OzA_Icon("oz-smsservice-smtp-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your SMTP E-mail service. This service allows your e-mail clients and e-mail servers to submit messages as E-mail to Ozeki")]
    [DataContract(Name = "OzSrv_Email_SMTP", Namespace = "Ozeki")]
    public class OzSrv_Email_SMTP : OzSrv_Network
    {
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


        /// <summary>
        /// Null until CreateProtocolStack runs. User accounts check for null before forwarding
        /// delivery events to it.
        /// </summary>
        public OzSMTPDeliveryReportHandler SMTPDeliveryReportHandler;

        public OzP SMTPServer;
        /// <summary>
        /// Name of the shared account used when authentication is off or no username is supplied.
        /// </summary>
        public const string DefaultUserName = "SmtpServer";

        protected override void networkServer_OnLoginRequest(object sender, OzEventArgs<OzAuthenticationRequestSynchronized> e)
        {
            string username = e.Item.Request.Username;
            string password = e.Item.Request.Password;
            OzP p = (OzP)e.Item.Request.StateObject;

            OzAuthenticationProvider provider = GetAuthenticationProvider();
           
            // With authentication enabled, a missing result or any status other than a successful
            // login is logged and ends the request. No client user is looked up in that case.
            if (Conf_P_EmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.None)
            {
                OzFeatureAuthentication.Instance.Authenticate(GetAuthenticationProvider(), e.Item);
                if (e.Item.Result == null || e.Item.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Information, "Login failed with username " + e.Item.Request.Username + ". Using authentication provider " + provider.ToString());
                    return;
                }
            }
            else
            {
                // With authentication off, a successful result is created using a placeholder
                // provider, so later code sees an accepted login regardless of the credentials.
                provider = new OzAuthenticationProvider();
                provider.Name = "SMTP authnetication disabled";

                var result = new OzAuthenticationResult(provider, e.Item.Request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                e.Item.Result = result;
            }

            OzLogger.Log(M.LogSource, LogLevel.Debug, "Successful login with username " + e.Item.Request.Username + ". Using authentication provider " + provider.ToString());
            OzC_NetworkUserBase c;
            string sessionid;
            // Only reached after a successful login. It resolves the client user from the
            // credentials and the connecting protocol p.
            findNetworkClientC(username, password, p, out c, out sessionid);
        }

        protected override void CreateProtocolStack()
        {
            // The handler is built from the client config before the stack exists, so delivery
            // events can be handled as soon as users connect.
            SMTPDeliveryReportHandler = new OzSMTPDeliveryReportHandler(Conf_C_EmailClient.SMTPServer, Conf_C_EmailClient.StatusReports, LogSource);

            ProtocolStack = new OzProtocolStack();
            // The TCP layer listens on Conf_Srv_NetworkService.Port, which is 25 unless changed.
            var cfg = OzP_TCPServer.CreateConfig("SMTP Server", Conf_Srv_NetworkService.Port, "TCP Server", true);
            var tcpServer = ProtocolStack.Push(typeof (OzP_TCPServer), cfg);
            cfg.CanLogCommunication = false;
            tcpServer.LogFormatter = new OzLogFormatter_PlainText();

            // STARTTLS must be set on the SMTP config here, before that config is pushed as the
            // top layer below. With SSL off, the flag is forced to false.
            if (UseSSL)
            {
                if(Conf_P_EmailSmtpServer.SSLConnectionMethod == OzConf_P_EmailSmtpServer.ConnectionSecurity.STARTTLS)
                {
                    Conf_P_EmailSmtpServer.STARTTLS = true;
                    SSLServerConfig.EnableSimplePassthrough = true;
                }
                else
                {
                    Conf_P_EmailSmtpServer.STARTTLS = false;
                    SSLServerConfig.EnableSimplePassthrough = false;
                }

                InitSSLProtocolLayer();
            }
            else
            {
                Conf_P_EmailSmtpServer.STARTTLS = false;
            }

            // The extractor sits between the transport or SSL layer and the SMTP protocol, and
            // logs its communication.
            var pduExtractCfg = new OzConf_P_EtxBytes(10);
            pduExtractCfg.CanLogCommunication = true;
            var pduExtractProtocol = ProtocolStack.Push(typeof (OzP_EtxPduExtractorBytes), pduExtractCfg);
            pduExtractProtocol.LogFormatter = new OzLogFormatter_PlainText();

            // The SMTP layer goes on top, and only then is the default user created. That user
            // exists only in no-authentication mode.
            SMTPServer = ProtocolStack.Push(typeof (OzP_EmailSmtpServer), Conf_P_EmailSmtpServer);
            createUnauthenticatedUser();
        }
        void createUnauthenticatedUser()
        {
            // The shared default user is only needed when authentication is off; otherwise users
            // are created as they log in.
            if (Conf_P_EmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.None)
                return;

            OzC_NetworkUserBase unauthenticatedUser;
            FindOrCreateNetworkClientUser(DefaultUserName, null, out unauthenticatedUser);
        }

        protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
        {
            // With authentication off, every name maps to the shared account. For example, "alice"
            // becomes "SmtpServer"; an empty name does too in any mode.
            if(string.IsNullOrEmpty(userName) || Conf_P_EmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.None)
                userName = DefaultUserName;
            return new OzC_NetworkUser_SmtpServer(userName);
        }


        protected override Type GetSupportedNetworkUserType()
        {
            return typeof(OzC_NetworkUser_SmtpServer);
        }

        public OzSrv_Email_SMTP()
        {
            // Standard SMTP port default. Conf_C_EmailDelivery is not created here.
            Conf_Srv_NetworkService.Port = 25;
            Conf_P_EmailSmtpServer = new OzConf_P_EmailSmtpServer();

            Conf_C_EmailClient = new OzConf_C_EmailClient_ForSMTPServer();
        }
    }
}
