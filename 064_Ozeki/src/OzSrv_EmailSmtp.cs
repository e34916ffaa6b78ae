/*
 * Hosts an SMTP listener as a network service. On connect it builds a protocol stack of TCP
 * server, newline framing and the SMTP server layer, then starts the top layer. Logins are either
 * checked against the configured authentication provider or, with SMTP authentication off, given a
 * synthetic success result. Successful logins register a client user linked back to this service.
 * With authentication off, all sessions share one default user, created right after connecting.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Ext.Email;

namespace Ozeki
{
    [OzA_NiceTypeName("E-mail SMTP service", ShortName = "SMTP service")]
    [OzA_Description("The SMTP service allows you to accept connections from other E-mail servers and E-mail clients.")]
    [OzA_Icon("oz-smsservice-smtp-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your E-mail SMTP service")]
    [DataContract(Namespace = "Ozeki", Name = "OzSrv_EmailSmtp")]
    public class OzSrv_EmailSmtp : OzSrv_NetworkBase
    {
        /// <summary>
        /// Name of the shared client user used when authentication is off or no username is given.
        /// </summary>
        public const string DefaultUserName = "SmtpServer"; 

        [DataMember]
        [OzA_NiceTypeName("E-mail SMTP server config")]
        [OzA_Form("E-mail server")]
        public OzConf_P_EmailSmtpServer Conf_P_EmailSmtpServer { get; set; }

        [DataMember]
        [OzA_Form("Delivery events", TabPage = "Delivery reports", TabpageMode = OzA_Form.OzTabpageMode.SubMenu)]
        public OzConf_C_EmailSmtpDelivery Conf_C_EmailDelivery { get; set; }

        [DataMember]
        [OzA_Form("Delivery reports", TabPage = "Delivery reports", TabpageMode = OzA_Form.OzTabpageMode.SubMenu)]
        public OzConf_C_EmailClient_ForSMTPServer Conf_C_EmailClient { get; set; }

        /// <summary>
        /// SMTP layer pushed in PerformConnect; null until the service first connects.
        /// </summary>
        public OzP SMTPServer;

        protected override OzAuthenticationProvider GetAuthenticationProvider()
        {
            return Conf_Srv_NetworkService.AuthProvider.Item;
        }

        protected override void networkServer_OnLoginRequest(object sender, OzEventArgs<OzAuthenticationRequestSynchronized> e)
        {
            string username = e.Item.Request.Username;
            OzP state = (OzP)e.Item.Request.StateObject;
            var provider = GetAuthenticationProvider(); 

            if (Conf_P_EmailSmtpServer.UseSMTPAuthentication)
            {
                // Waits up to 8 seconds for the provider; a missing or non-success result counts
                // as a failed login.
                OzFeatureAuthentication.Instance.Authenticate(GetAuthenticationProvider(),
                    e.Item, TimeSpan.FromSeconds(8));
                if (e.Item.Result == null || e.Item.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Login failed with username " + e.Item.Request.Username
                     + ". Using authentication provider " + provider.ToString());
                    // Returning here skips registration, so a failed login gets no client user.
                    return;
                }
            } else
            {
                // Placeholder provider, built only so the result and the log line have a provider
                // to name; every login is accepted.
                provider = new OzAuthenticationProvider();
                ((OzManagedItemWithName)provider).Name = "SMTP authnetication disabled";
                var res = new OzAuthenticationResult(provider, e.Item.Request,
                    OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                e.Item.Result = res;
            }
            OzLogger.Log(M.LogSource, LogLevel.Info, "Successful login with username " + e.Item.Request.Username
                + ". Using authentication provider " + provider.ToString());

            // Reached only after success in either branch.
            registerNetworkClientAsC(username, state);
        }


        public void ProcessSubmitReport(OzC_NetworkUserBase user, OzMessageDeliveryTask task, OzDeliveryReport report)
        {
        }

        public void ProcessDeliveryReport(OzC_NetworkUserBase user, OzMessageDeliveryTask task, OzDeliveryReport report)
        {
        }

        protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
        {
            // Example: username "alice" with authentication off becomes "SmtpServer", so all
            // unauthenticated sessions map to one user.
            if (string.IsNullOrEmpty(userName) || !Conf_P_EmailSmtpServer.UseSMTPAuthentication)
            {
                userName = DefaultUserName;
            }
            return new OzC_NetworkUser_SmtpServer(userName);
        }

        protected override Type GetSupportedNetworkUserType()
        {
            return typeof(OzC_NetworkUser_SmtpServer);
        }

        /// <summary>
        /// Gives each registered user a reference back to this service.
        /// </summary>
        protected override void registerNetworkClientAsCFinalize(OzC_NetworkUserBase user)
        {
            ((OzC_NetworkUser_SmtpServer)user).SmtpService = this;
        }

        public override void CreateDefaultValues<T>()
        {
            // Port 25 is the standard SMTP port.
            Conf_Srv_NetworkService.Port = (OzPort)25;
            Conf_Srv_NetworkService.LimitConnectionToOneLinkPerUser = true;
            // Creates the server config if absent, so the call below has a target.
            if (Conf_P_EmailSmtpServer == null)
            {
                Conf_P_EmailSmtpServer = new OzConf_P_EmailSmtpServer();
            }
            Conf_P_EmailSmtpServer.CreateDefaultValues<T>();
            base.CreateDefaultValues<T>();
        }

        private void createConfig()
        {
            Conf_P_EmailSmtpServer = new OzConf_P_EmailSmtpServer();
        }

        protected override void PerformConnect()
        {
            // A new stack is built on each connect, with layers pushed from the bottom up.
            ProtocolStack = new OzProtocolStack();

            var ConfBaseTCPServer = OzP_TCPServer.CreateConfig("SMPP Server",
                (int)Conf_Srv_NetworkService.Port, "TCP Server", true);
            var protTcpServer = ProtocolStack.Push(typeof(OzP_TCPServer), ConfBaseTCPServer);
            ConfBaseTCPServer.CanLogCommunication = true;
            protTcpServer.LogFormatter = new OzLogFormatter_PlainText();

            // Splits the TCP byte stream at each newline byte, so the SMTP layer receives one text
            // line per unit.
            var confEtxExtractor = new OzConf_P_EtxBytes((byte)'\n');
            ProtocolStack.Push(typeof(OzP_EtxPduExtractorBytes), confEtxExtractor);
            // Uses Conf_P_EmailSmtpServer as the layer's config, so that config must exist before
            // connecting.
            SMTPServer = ProtocolStack.Push(typeof(OzP_EmailSmtpServer), Conf_P_EmailSmtpServer);

            ProtocolStack.LogSource = M.LogSource;
            ProtocolStack.ID = ID;

            // Event handlers are attached before the top layer connects.
            wireUpConnectionEvents();
            ProtocolStack.TopLayer.Connect();
            // Runs after Connect and does nothing when authentication is on.
            createUnauthenticatedUser();
        }

        private void createUnauthenticatedUser()
        {
            if (Conf_P_EmailSmtpServer.UseSMTPAuthentication)
            {
                return;
            }
            OzC_NetworkUserBase user;
            FindOrCreateNetworkClientUser(DefaultUserName, out user);
        }

        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Only newly created services get a fresh config; loaded ones keep their deserialized
            // settings.
            if (createAction == OzCreateAction.Created)
            {
                createConfig();
            }
        }
    }

}
