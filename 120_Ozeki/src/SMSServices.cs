/*
 * Network SMS service that accepts client connections, creates OzC_NetworkUser accounts for them
 * and can place an SSL layer on its protocol stack. InitSSLProtocolLayer pushes that layer with
 * SSLServerConfig. The wire-up and wire-down hooks attach and detach its certificate-change
 * handler, which stores the new certificate, updates the service and refreshes the exported
 * certificate link. New services start with UseSSL off, then the init chain passes on to
 * PerformInitLoadedOrCreated3.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;


using System.Security.Cryptography.X509Certificates;
using Ozeki.GUIAttributes;
using Ozeki.Ozeci;
using Ozeki.Serialization;
using System.IO;
using Ozeki.Security;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS service", ShortName = "SMS service")]
    [OzA_Description("The SMS service allows you to accept connections from SMS clients over the Internet.")]
    [OzA_Icon("OzSMSServiceSMPP_Icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your SMS service")]
    [DataContract(Name = "OzSrv_Network", Namespace = "Ozeki")]
    public class OzSrv_Network : OzSrv_NetworkBase
    {
        
        #region Messaging

        //This function returns the type of the supported network user

        protected override Type GetSupportedNetworkUserType() { return typeof(OzC_NetworkUser); }
        /// <summary>
        /// User names received here become OzC_NetworkUser accounts, matching the supported type
        /// above.
        /// </summary>
        protected override OzC_NetworkUserBase createNetworkClientUser(string userName) { return new OzC_NetworkUser(userName); }

        #endregion
        
        #region SSL

        /// <summary>
        /// Null until InitSSLProtocolLayer runs with a protocol stack; the event hooks return early
        /// while it is null.
        /// </summary>
        protected OzP_SSL SSL;

        [DataMember]
        [OzA_Form("SSL")]
        public OzConf_P_SSLServer SSLServerConfig { get; set; }

        [DataMember]
        [OzA_ComboOption]
        [OzA_Form("UseSSL", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Before_middle_right, GroupBoxHidden = true, Label = "", TabPage = "Advanced",
        GroupBox = "SSL", After = "Use SSL connection", Order = 99,
        Description = "Use SSL connection to encrypt the communication.",
        Popup = "This protocol does not offer encryption by default. People monitoring the network might be able to read the messages sent through the link. Ozeki offers an extra SSL connection layer above the TCP/IP link. Enable this option to require SSL. If you enable this option, this SSL layer.")]
        [OzA_Details_ControlTable(Section = "Connection", Type = typeof(OzGPC_CheckboxIndication), Label = "SSL")]
        public bool UseSSL { get; set; }

        /// <summary>
        /// Only switches SSL off; called for newly created services.
        /// </summary>
        private void createSSL() {
            UseSSL = false;
        }

        /// <summary>
        /// Path of the certificate received through SSL; empty when no SSL configuration exists.
        /// </summary>
        [OzA_Details_ControlTable("ExportedCert", Section = "Received certificate", Type=typeof(OzGPC_Downloadlink), LabelVisibility = OzVisibility.Visible)]
        public string ExportedCert{ get{ if (SSLServerConfig == null) { return string.Empty; } return SSLServerConfig.ReceivedCertPath;} }

        /// <summary>
        /// Does nothing without a protocol stack; otherwise SSL holds the pushed layer, or null if
        /// that layer is not an OzP_SSL.
        /// </summary>
        protected void InitSSLProtocolLayer()
		{
            if (ProtocolStack == null) { return; }
            SSL = ProtocolStack.Push (typeof(OzP_SSL), SSLServerConfig) as OzP_SSL;
		}

        /// <summary>
        /// Paired with wireDownConnectionEvents2, which removes exactly the handler added here.
        /// </summary>
        protected sealed override void wireUpConnectionEvents2()
        {
            if (SSL == null) { return; }
            SSL.OnCertificateChange += SSL_OnCertificateChange;
        }

        protected sealed override void wireDownConnectionEvents2()
        {
            if (SSL == null) { return; }
            SSL.OnCertificateChange -= SSL_OnCertificateChange;
        }

        /// <summary>
        /// Saves the new certificate in the configuration and hands that configuration back to the
        /// SSL layer. It then asks the manager to update this service and refreshes the
        /// ExportedCert link; without a configuration it does nothing.
        /// </summary>
        private void SSL_OnCertificateChange(object sender, OzEventArgs<X509Certificate2> e)
        {
            if (SSLServerConfig == null) { return; }
            SSLServerConfig.ChangeCertificate(e.Item);
            SSL.Config = SSLServerConfig;
            OzSrvManager.Instance.MasterUpdate(this , false);
            CallOnPropertyChanged("ExportedCert");
        }

        #endregion

        /// <summary>
        /// Sealed step of the init chain: SSL defaults apply only to newly created services, while
        /// loaded ones keep their stored setting.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                createSSL();
            }
            PerformInitLoadedOrCreated3(createAction);
        }


        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction){    }

    }

    /// <summary>
    /// Type selector over the registered service types, used by the service setup form.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "A service allows you to provide services over the network to your employees or customers. Please select the service you wish to setup.")]
    public class OzGPC_TypeSelector_Srv : OzTypeSelector_Reg<OzSrv>
    { }

}
