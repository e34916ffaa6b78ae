/*
 * Adds an optional SSL layer and certificate tracking to the SMS client. The layer is held in the
 * SSL field and configured from SSLClientConfig. A subclass pushes it by calling
 * InitSSLProtocolLayer, and subscribeEvents2 attaches the certificate handler only when it exists.
 * When the layer reports a new server certificate, the handler writes it into the config, hands
 * the config back to the layer, saves the client through the connection manager and refreshes the
 * ExportedCert download link. Initialization hooks are sealed here, so subclasses continue through
 * PerformInitLoadedOrCreated3.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    [DataContract(Name = "OzC_SMSClientSSL", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SMS", ShortName = "SMS", Plural = "SMS")]
    [OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessageMini.svg")]
    public class OzC_SMSClientSSL : OzC_SMSClient, IOzHumanMessaging_SendAndReceive, IOzHumanMessaging_Send, IOzChat, IOzTestFormProvider, IOzNotificationTarget
    {

        /// <summary>
        /// Null until InitSSLProtocolLayer pushes an OzP_SSL onto the stack. The subscribe,
        /// unsubscribe and certificate paths all depend on it.
        /// </summary>
        protected OzP_SSL SSL;

        [DataMember]
        [OzA_Form("SSL")]
        public OzConf_P_SSLClient SSLClientConfig
        {
            get;
            set;
        }

        [DataMember]
        [OzA_ComboOption]
        [OzA_Form("UseSSL",
            Label = "",
            TabPage = "Advanced",
            GroupBox = "SSL",
            Type = typeof(OzGPC_CheckBox),
            LabelPosition = OzA.LabelPosition.After,
            GroupBoxHidden = true,
            Description = "Use SSL connection to encrypt the communication.",
            Popup = "This protocol does not offer encryption by default. People monitoring the network might be able to read the messages sent through the link. " +
                "Ozeki offers an extra SSL connection layer above the TCP/IP link. Enable this option to require SSL. ",
            After = "Use SSL connection",
            Order = 99)]
        public bool UseSSL
        {
            get;
            set;
        }

        [OzA_Details_ControlTable("ExportedCert",
             Section = "Received certificate",
             Popup = "When you connect to a remote server over SSL, you receive a certificate from the server during SSL connection setup. " +
                "This certificate can be used to validate the remote server, to make sure you connected to the service you expected to connect to. If you setup validation, you " +
                "may avoid man in the middle attacks.<BR><BR>In the Advanced tab of the configuration form, you can configure SSL validation, to protect you.",
             LabelVisibility = OzVisibility.Hidden,
             Type = typeof(OzGPC_Downloadlink))]
        public string ExportedCert
        {
            get
            {
                // Without an SSL config there is no received-certificate path, so the download
                // link gets an empty string instead of throwing.
                if (SSLClientConfig == null)
                {
                    return string.Empty;
                }

                return SSLClientConfig.ReceivedCertPath;
            }
        }

        public OzC_SMSClientSSL()
        {
        }

        /// <summary>
        /// Stores the given SMPP client config as this connection's Config.
        /// </summary>
        public OzC_SMSClientSSL(OzConf_C_SMSClient_SMPP config)
        {
            this.Config = config;
        }

        /// <summary>
        /// Sealed so that every subclass goes through this step. Only a newly created client is
        /// reset to plain TCP, and a loaded one keeps its saved UseSSL value. Subclass
        /// initialization runs afterwards in PerformInitLoadedOrCreated3.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                UseSSL = false;
            }
            this.PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Does nothing while there is no protocol stack. The "as" cast leaves SSL null if the
        /// pushed layer is not an OzP_SSL, which turns off certificate tracking.
        /// </summary>
        protected void InitSSLProtocolLayer()
        {
            if (ProtocolStack == null)
            {
                return;
            }

            this.SSL = ProtocolStack.Push(typeof(OzP_SSL), SSLClientConfig) as OzP_SSL;
        }

        /// <summary>
        /// Without an SSL layer there is nothing to listen to, so the handler stays detached.
        /// </summary>
        protected sealed override void subscribeEvents2()
        {
            if (SSL == null)
            {
                return;
            }
            SSL.OnCertificateChange += SSL_OnCertificateChange;
        }

        protected sealed override void unsubscribeEvents2()
        {
            if (SSL == null)
            {
                return;
            }
            SSL.OnCertificateChange -= SSL_OnCertificateChange;
        }

        /// <summary>
        /// Runs only while subscribed, which requires SSL to be non-null, so the later SSL.Config
        /// assignment has a layer to write to.
        /// </summary>
        void SSL_OnCertificateChange(object sender, OzEventArgs<X509Certificate2> e)
        {
            if (SSLClientConfig == null)
            {
                return;
            }

            //change the certificate to the updated value.
            SSLClientConfig.ChangeCertificate(e.Item);

            //Update the config for the SSL layer.
            SSL.Config = SSLClientConfig;

            //Save the config.
            OzConnectionManager.Instance.MasterUpdate(this);
            // Raises a change notification for ExportedCert so the download link shows the new
            // certificate path.
            CallOnPropertyChanged("ExportedCert");
        }
    }
}
