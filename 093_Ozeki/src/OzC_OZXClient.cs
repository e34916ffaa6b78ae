/*
 * Outgoing OZX connection to a remote server. On connect it builds a protocol stack of TCP,
 * optional SSL and the OZX layer on top, and it listens to that top layer for connect, disconnect,
 * received data and submit results. Outgoing messages are checked in In and passed down the stack
 * by Submit. Submit results become submit reports, and incoming PDUs are routed as delivery
 * reports or as new messages. Disconnect unsubscribes and disposes the stack and sets it to null,
 * so later submits fail until the next connect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    [OzA_NiceTypeName("OZX client", ShortName = "OZX client")]
    [OzA_Icon("OzSMSClient_SMPP.svg", Mini16x16 = "RadioTower_top_menu.svg")]
    [DataContract(Name = " OzC_OZXClient", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the OZX client connection details to use, when sending SMS messages.", GroupBoxWidth = "500px")]
    [OzA_Description("The OZX (Ozeki Exchange) protocol is a very efficient protocol, that can be used to connect your PC directly to the Short Message Service Center (SMSC) of the service provider. This way you can send and receive SMS messages over the Internet or over a private IP network.", DescriptionTitle = "IP SMS connections (SMS)", Order = -990)]
    [KnownType(typeof(OzConf_C_OZXClient))]
    public class OzC_OZXClient : OzC, IOzSMSConnection, IOzSMSNetConnection, IOzMonitored
    {
        /// <summary>
        /// Created by each connect and set to null when disposed. Submit and PerformDisconnect
        /// check it for null.
        /// </summary>
        private OzProtocolStack ProtocolStack;
        /// <summary>
        /// Set only when UseSSL is on while the stack is built. The certificate event subscription
        /// depends on it.
        /// </summary>
        protected OzP_SSL SSL;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        [OzA_Details_ControlTable("Connect to", Section = "Connection")]
        public string Host
        {
            get
            {
                return this.Conf_C_OZXClient.TcpClientConfig.RemoteHost + ":" + this.Conf_C_OZXClient.TcpClientConfig.RemotePort.ToString();
            }
        }

        [OzA_Details_ControlTable("User name", Section = "Connection")]
        public string UserName
        {
            get
            {
                return this.Conf_C_OZXClient.Username;
            }
        }

        public OzConf_C_OZXClient Conf_C_OZXClient
        {
            get
            {
                // Direct cast, so it throws if Config holds another config type.
                return (OzConf_C_OZXClient)this.Config;
            }
        }

        protected override void CreateDefaultConfig()
        {
            // Default port 9580 matches the default port of the OZX service. Communication logging
            // starts off at both the TCP and the connection level.
            OzConf_C_OZXClient ozConfCoZxClient = new OzConf_C_OZXClient();
            ozConfCoZxClient.TcpClientConfig.CanLogCommunication = false;
            ozConfCoZxClient.TcpClientConfig.RemotePort = 9580;
            this.Config = ozConfCoZxClient;
            this.CanLogCommunication = false;
        }

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Memory;
        }

        /// <summary>
        /// Connection is made only on request, never automatically.
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.ManualOnly;
            }
        }

        public override string ConfigDescription
        {
            get
            {
                return this.Conf_C_OZXClient.TcpClientConfig.RemoteHost + ":" + this.Conf_C_OZXClient.TcpClientConfig.RemotePort.ToString();
            }
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// The stack must exist before Connect. A new one is built each time, from the
        /// configuration as it is then.
        /// </summary>
        protected override void PerformConnect()
        {
            this.createProtocolStack();
            this.ProtocolStack.Connect();
        }

        /// <summary>
        /// Layer order is fixed: TCP at the bottom, SSL above it when enabled, OZX at the top. The
        /// OZX layer becomes LayerTop, and subscribeEvents hooks into it. Its config is built from
        /// scratch on each connect from the stored username and password. The push result is cast
        /// to OzP_KeepAlive to switch on keeping the connection.
        /// </summary>
        private void createProtocolStack()
        {
            this.ProtocolStack = new OzProtocolStack();
            // Set on the stored TCP config before pushing, so the TCP layer is created with its
            // own receiver thread.
            this.Conf_C_OZXClient.TcpClientConfig.IsIndependentReceiverThread = true;
            this.ProtocolStack.Push(typeof(OzP_TCPClient), this.Conf_C_OZXClient.TcpClientConfig);
            if (this.UseSSL)
                this.InitSSLProtocolLayer();
            ((OzP_KeepAlive)this.ProtocolStack.Push(typeof(OzP_OZX), new OzConf_P_OZXClient()
            {
                Username = this.Conf_C_OZXClient.Username,
                Password = this.Conf_C_OZXClient.Password,
                CanLogCommunication = this.CanLogCommunication
            })).ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = true;
            this.ProtocolStack.LogSource = this.LogSource;
            this.ProtocolStack.ID = this.ID;
            // Must come after the SSL layer is pushed, because the SSL subscription is skipped
            // while the SSL field is null.
            this.subscribeEvents();
        }

        /// <summary>
        /// Keeping the connection is switched off on the OZX layer before disconnecting, reversing
        /// the true value set when the stack was built. Then the stack is disposed.
        /// </summary>
        protected override void PerformDisconnect()
        {
            if (this.ProtocolStack == null)
                return;
            ((OzP_KeepAlive)this.ProtocolStack.Find(typeof(OzP_OZX))).ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = false;
            this.ProtocolStack.Disconnect();
            this.disposeProtocolStack();
        }

        /// <summary>
        /// Handlers are removed before Dispose, so the old stack no longer reaches this object.
        /// Setting the field to null makes repeat calls return at once and makes Submit return
        /// Error.
        /// </summary>
        private void disposeProtocolStack()
        {
            if (this.ProtocolStack == null)
                return;
            this.unsubscribeEvents();
            this.ProtocolStack.Disconnect();
            this.ProtocolStack.Dispose();
            this.ProtocolStack = null;
        }

        protected void subscribeEvents()
        {
            this.ProtocolStack.LayerTop.OnConnected += new EventHandler<OzConnEventArgs>(this.Protocol_OnConnected);
            this.ProtocolStack.LayerTop.OnDisconnected += new EventHandler<OzConnEventArgs>(this.Protocol_OnDisconnected);
            this.ProtocolStack.LayerTop.OnDataReceived += new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnDataReceived);
            this.ProtocolStack.LayerTop.OnSubmitSuccessful += new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnSubmitSuccessful);
            this.ProtocolStack.LayerTop.OnSubmitFailed += new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnSubmitFailed);
            this.subscribeEventsSSL();
        }

        protected void unsubscribeEvents()
        {
            this.ProtocolStack.LayerTop.OnConnected -= new EventHandler<OzConnEventArgs>(this.Protocol_OnConnected);
            this.ProtocolStack.LayerTop.OnDisconnected -= new EventHandler<OzConnEventArgs>(this.Protocol_OnDisconnected);
            this.ProtocolStack.LayerTop.OnDataReceived -= new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnDataReceived);
            this.ProtocolStack.LayerTop.OnSubmitSuccessful -= new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnSubmitSuccessful);
            this.ProtocolStack.LayerTop.OnSubmitFailed -= new EventHandler<OzPDUTransferEventArgs>(this.Protocol_OnSubmitFailed);
            this.unsubscribeEventsSSL();
        }

        private void Protocol_OnDisconnected(object sender, OzConnEventArgs e)
        {
            this.CallOnDisconnected();
        }

        private void Protocol_OnConnected(object sender, OzConnEventArgs e)
        {
            this.CallOnConnected();
        }

        /// <summary>
        /// Checks are made in this order: empty text is rejected, then system messages are accepted
        /// without sending, then a blank recipient is rejected. Because of this order, a system
        /// message with empty text still gets a rejected submit report and Error. Only messages
        /// that pass all three are submitted.
        /// </summary>
        public sealed override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage message = task.Message;
            if (string.IsNullOrEmpty(message.Text))
            {
                string str = "The message text is empty. Message dropped. " + message.ToString();
                OzLogger.Log(this.LogSource, LogLevel.Error, str);
                task.Message.AddSubmitReport(new OzSubmitReport(this.ID, OzSubmitReport.SubmitStatusType.Rejected, "", str));
                return OzProcResult.Error;
            }
            if (message.IsSystemMessage())
                return OzProcResult.OK;
            // Whitespace-only recipients count as empty once trimmed.
            if (string.IsNullOrEmpty(CyneTraStrings.Trim(message.ToAddress)))
            {
                string str = "Could not find a valid recipient for SMS messaging in message.";
                OzLogger.Log(this.LogSource, LogLevel.Error, str + message.ToString());
                task.Message.AddSubmitReport(new OzSubmitReport(this.ID, OzSubmitReport.SubmitStatusType.Rejected, "", str));
                return OzProcResult.Error;
            }
            return this.Submit(task);
        }

        /// <summary>
        /// The field is read once into a local, so a disconnect that sets it to null between the
        /// check and the call cannot cause a null dereference. The error text from SendData is
        /// dropped; only the result is returned.
        /// </summary>
        protected OzProcResult Submit(OzMessageDeliveryTask task)
        {
            string errorMessage;
            OzProtocolStack protocolStack = this.ProtocolStack;
            if (protocolStack != null)
                return protocolStack.SendData(task, out errorMessage);
            return OzProcResult.Error;
        }

        /// <summary>
        /// The report is recorded first. The public event is raised only when the event carries a
        /// PDU.
        /// </summary>
        private void Protocol_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            this.SubmitSuccessFull(e);
            if (e.PDU != null)
                this.CallOnSMSSubmitSuccessful(e);
        }

        /// <summary>
        /// Adds an OK report that carries the message ID. It then creates a delivery-report router
        /// entry for the task, the same router that handleIncomingDeliveryReport later passes
        /// incoming reports to, and reports acceptance to the messaging power.
        /// </summary>
        protected void SubmitSuccessFull(OzPDUTransferEventArgs e)
        {
            if (e.PDU == null)
                return;
            OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
            OzSubmitReport submitReport = new OzSubmitReport(this.ID, OzProcResult.OK, task.Message.ID, null);
            task.Message.AddSubmitReport(submitReport);
            OzRouterDeliveryReport.Instance.CreateEntry(this, task, task.Message.ID, null);
            this.Msg.ReportSubmitAccepted(task, submitReport);
        }

        /// <summary>
        /// Events without a PDU are ignored completely, with no report and no event. Otherwise the
        /// failure text from the transfer becomes the report text. The message's own SubmitReport
        /// is then passed on as the rejection, and OnSubmitFailed is raised.
        /// </summary>
        private void Protocol_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
            if (e.PDU == null)
                return;
            OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
            OzSubmitReport submitReport = new OzSubmitReport(this.ID, OzProcResult.Error, task.Message.ID, e.TransferMessage);
            task.Message.AddSubmitReport(submitReport);
            this.Msg.ReportSubmitRejected(task, task.Message.SubmitReport);
            this.CallOnSMSSubmitFailed(e);
        }

        public event EventHandler<OzPDUTransferEventArgs> OnSubmitSuccessful;

        private void CallOnSMSSubmitSuccessful(OzPDUTransferEventArgs e)
        {
            OzEventArgsExtension.Raise<OzPDUTransferEventArgs>(this.OnSubmitSuccessful, this, e, null);
        }

        public event EventHandler<OzPDUTransferEventArgs> OnSubmitFailed;

        private void CallOnSMSSubmitFailed(OzPDUTransferEventArgs e)
        {
            OzEventArgsExtension.Raise<OzPDUTransferEventArgs>(this.OnSubmitFailed, this, e, null);
        }

        /// <summary>
        /// Each PDU is first tried as a delivery report, then as a message task. A PDU of any other
        /// type is silently ignored.
        /// </summary>
        private void Protocol_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            if (this.handleIncoming_DeliveryReport(e.PDU))
                return;
            this.handleIncoming_Message(e.PDU);
        }

        private bool handleIncoming_DeliveryReport(object pdu)
        {
            OzDeliveryReport dr = pdu as OzDeliveryReport;
            if (dr == null)
                return false;
            // Processed synchronously on the report thread; true tells the caller the PDU was used
            // up.
            this.RunOnReportThreadSync("OzC_SMSClient/Protocol_OnDataReceived", () => this.handleIncomingDeliveryReport(dr));
            return true;
        }

        private void handleIncomingDeliveryReport(OzDeliveryReport dr)
        {
            if (this.Config.CanLogMessagingEvents)
                OzLogger.Log(this.LogSource, LogLevel.Debug, "Delivery report received. " + dr);
            OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, dr);
        }

        private void handleIncoming_Message(object pdu)
        {
            OzMessageDeliveryTask task = pdu as OzMessageDeliveryTask;
            if (task == null)
                return;
            if (this.Config.CanLogMessagingEvents)
                OzLogger.Log(this.LogSource, LogLevel.Debug, "Message received. " + task);
            // Passes the received message on as outgoing from this connection.
            this.Msg.Out(task, false);
        }

        /// <summary>
        /// The window size of 50 is set only after the powers exist and only if the messaging power
        /// was created.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerMessaging_MPM));
            this.CreatePower(typeof(OzPowerMessaging_Odometer));
            this.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            this.CreatePower(typeof(OzPowerEventLog));
            this.CreatePower(typeof(OzPowerUninstall));
            if (this.Msg == null)
                return;
            this.Msg.WindowSize = 50;
        }

        [DataMember]
        [OzA_Form("SSL")]
        public OzConf_P_SSLClient SSLClientConfig { get; set; }

        [DataMember]
        [OzA_ComboOption]
        [OzA_Form("UseSSL", Label = "", TabPage = "Advanced", GroupBox = "SSL", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Below, GroupBoxHidden = true, Description = "Use SSL connection to encrypt the communication.", Popup = "This protocol does not offer encryption by default. People monitoring the network might be able to read the messages sent through the link. Ozeki offers an extra SSL connection layer above the TCP/IP link. Enable this option to require SSL. ", After = "Use SSL connection", Order = 99)]
        [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndicationLabel))]
        public bool UseSSL { get; set; }

        /// <summary>
        /// Path of the certificate received from the server, or an empty string when there is no
        /// SSL config.
        /// </summary>
        [OzA_Details_ControlTable("ExportedCert", Section = "Received certificate", Popup = "When you connect to a remote server over SSL, you receive a certificate from the server during SSL connection setup. This certificate can be used to validate the remote server, to make sure you connected to the service you expected to connect to. If you setup validation, you may avoid man in the middle attacks.<BR><BR>In the Advanced tab of the configuration form, you can configure SSL validation, to protect you.", LabelVisibility = OzVisibility.Hidden, Type = typeof(OzGPC_Downloadlink))]
        public string ExportedCert
        {
            get
            {
                if (this.SSLClientConfig == null)
                    return string.Empty;
                return this.SSLClientConfig.ReceivedCertPath;
            }
        }

        /// <summary>
        /// Does nothing until a stack exists. The pushed layer is kept in SSL for certificate
        /// events.
        /// </summary>
        protected void InitSSLProtocolLayer()
        {
            if (this.ProtocolStack == null)
                return;
            this.SSL = this.ProtocolStack.Push(typeof(OzP_SSL), this.SSLClientConfig) as OzP_SSL;
        }

        private void subscribeEventsSSL()
        {
            if (this.SSL == null)
                return;
            this.SSL.OnCertificateChange += new EventHandler<OzEventArgs<X509Certificate2>>(this.SSL_OnCertificateChange);
        }

        private void unsubscribeEventsSSL()
        {
            if (this.SSL == null)
                return;
            this.SSL.OnCertificateChange -= new EventHandler<OzEventArgs<X509Certificate2>>(this.SSL_OnCertificateChange);
        }

        /// <summary>
        /// Saves the new server certificate into the stored SSL config and gives that config back
        /// to the layer. It then asks the connection manager to update this connection and signals
        /// that ExportedCert changed, so the download link refreshes.
        /// </summary>
        private void SSL_OnCertificateChange(object sender, OzEventArgs<X509Certificate2> e)
        {
            if (this.SSLClientConfig == null)
                return;
            this.SSLClientConfig.ChangeCertificate(e.Item);
            this.SSL.Config = this.SSLClientConfig;
            OzConnectionManager.Instance.MasterUpdate(this, false);
            this.CallOnPropertyChanged(nameof(ExportedCert));
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }

        public OzC_OZXClient()
        {
        }

        /// <summary>
        /// Uses the given config as it is; CreateDefaultConfig is not called here.
        /// </summary>
        public OzC_OZXClient(OzConf_C_OZXClient config)
        {
            this.Config = config;
        }

        /// <summary>
        /// BatchSize is set before the base initialization runs.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            this.BatchSize = 50;
            base.PerformInitLoadedOrCreated(createAction);
        }
    }
}
