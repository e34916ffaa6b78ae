using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.ServiceModel.Description;
using System.Threading;
using System.Web.Services;
using System.Xml.Serialization;

namespace Ozeki {
    using Ozeki.SendSmsService;


    [OzA_NiceTypeName("SMS Sunrise")]
    [OzA_Icon("HTTPserver_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the connection details for sending SMS messages.",
        GroupBoxWidth = "500px")]

    [OzA_Description(
    "The Sunrise (Switzerland) connection allows you to connect to the Sunrise service provider for sending" +
    " and receiving SMS messages. To use this service you need an account" +
    "(username and password) provided by Sunrise.",
        DescriptionTitle = "IP SMS connections, service provider specific (SMS)", Order = 110020)]

    [DataContract(Namespace = "Ozeki", Name = " OzC_SMSSunrise")]
    [KnownType(typeof(OzConf_C_SMSSunrise))]

    public class OzC_SMSSunrise : OzC, IOzUpdateNotification, IOzSMSConnection, IOzSMSNetConnection, IOzMonitored {

        #region singletone openned
        public static OzC_SMSSunrise Instance;
        public static Dictionary<string, OzC_SMSSunrise> Instances;
        #endregion


        #region private variables
#if PARLAYX_HOSTING
        OzWebServiceHost_notifySmsReception receiveMessageHost;
        OzWebServiceHost_notifySmsDeliveryReceipt receiveNotificationHost;
#endif
        ManualResetEvent waitEvent;
        object objectLock;
        int subbmittedMessages;
        DateTime lastSent;
        #endregion

        #region c-tor
        public OzC_SMSSunrise() {
        }
        #endregion

        #region CreatePowers
        protected override void CreatePowers() {
            base.CreatePowers();
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
            CreatePower(typeof(OzPowerDeliveryReports));
        }
        #endregion

        #region ProcessDeliveryReport
        public void ProcessDeliveryReport(OzDeliveryReport dr) {
            if(Config.CanLogMessageDetails)
                OzLogger.Log(LogSource, LogLevel.Information, "Delivery report received. " + dr.ToString());
            OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, dr);
        }
        #endregion

        #region OutToEngine
        public void OutToEngine(OzMessage message) {
            if (string.IsNullOrEmpty(message.ToAddress)) {
                message.ToAddress = ConfigOfSunrise.TelephoneNumber;
            }
            OzMessageDeliveryTask task = new OzMessageDeliveryTask(message);
            OzLogger.Log(LogSource, LogLevel.Information, "Message received. " + task.ToString());
            Msg.Out(task);

            if (PowerHost.HasPower<OzPowerSubscribers>()) {
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Out_ToSubscribers(message);
            }
        }
        #endregion

        #region In
        public sealed override OzProcResult In(OzMessageDeliveryTask task) {
            OzMessage message = task.Message;

            if(ConfigOfSunrise.forceWait && subbmittedMessages > 0) {
                delaySend();
            }

            if(ConfigOfSunrise.forceWait) {
                lock (objectLock) {
                    subbmittedMessages++;
                    lastSent = DateTime.Now;
                }
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Sending Message " + message.ID + ": " + message.ToString());
            string[] da = new string[] { message.ToAddress };
            string mt = message.Text;
            string sa = ConfigOfSunrise.Overridable ? ConfigOfSunrise.TelephoneNumber.Replace("+", "") : message.FromAddress.Replace("+", "");
            ChargingInformation chi = null;

            List<SmppParam> sps;
            if(!string.IsNullOrEmpty(ConfigOfSunrise.chAmount)) {
                try {
                    chi = new ChargingInformation() { amount = decimal.Parse(ConfigOfSunrise.chAmount), amountSpecified = true, code = ConfigOfSunrise.chCode, currency = "CHF", description = ConfigOfSunrise.chDescription };
                } catch(Exception ex) {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Invalid Charging information for " + message.ToString() + ". " + ex.Message);
                }
            }
            sps = new List<SmppParam> {
                new SmppParam() { key = "SERVICE_TYPE", @string = ConfigOfSunrise.smServiceType },
                new SmppParam() { key = "SOURCE_ADDR_TON", @string = ConfigOfSunrise.smSourceAddrTon },
                new SmppParam() { key = "SOURCE_ADDR_NPI", @string = ConfigOfSunrise.smSourceAddrNpi },
                new SmppParam() { key = "DEST_ADDR_TON", @string = ConfigOfSunrise.smDestAddrTon },
                new SmppParam() { key = "DEST_ADDR_NPI", @string = ConfigOfSunrise.smDestAddrNpi },
                new SmppParam() { key = "ESM_CLASS", @string = ConfigOfSunrise.smEsmClass },
                new SmppParam() { key = "PROTOCOL_ID", @string = ConfigOfSunrise.smProtocolId },
                new SmppParam() { key = "PRIORITY_FLAG", @string = ConfigOfSunrise.smPriorityFlag },
                new SmppParam() { key = "SCHEDULE_DELIVERY_TIME", @string = ConfigOfSunrise.smScheduleDeliveryTime },
                new SmppParam() { key = "VALIDITY_PERIOD", @string = ConfigOfSunrise.smValidityPeriod },
                new SmppParam() { key = "DATA_CODING", @string = ConfigOfSunrise.smDataCoding },
                new SmppParam() { key = "SM_DEFAULT_MSG_ID", @string = ConfigOfSunrise.smSmDefaultMsgId },
            };

            if(ConfigOfSunrise.smReceiptedMessageId) {
                sps.Add(new SmppParam() { key = "RECEIPTED_MESSAGE_ID", @string = message.ID });
            }

            if(!string.IsNullOrEmpty(ConfigOfSunrise.smAdditionalParameters)) {
                try {
                    foreach(string sp in ConfigOfSunrise.smAdditionalParameters.Split(new char[] { ';' })) {
                        try {
                            string[] opp = sp.Split(new char[] { ':' });
                            sps.Add(new SmppParam() { key = opp[0].Trim(), @string = opp[1].Trim() });
                        } catch(Exception ex) {
                            OzLogger.Log(LogSource, LogLevel.Warning, "Invalid Additional SMPP parameter found in parameterlist: A parameter must conist of a param: value pair. " + message.ToString() + ". " + ex.Message);
                        }
                    }
                } catch(Exception ex) {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Invalid Additional SMPP parameterlist: The list must contain param:value pairs separated by semicolons." + message.ToString() + ". " + ex.Message);
                }
            }
            if(!ConfigOfSunrise.includeSmppParameters) {
                sps.RemoveAll(item => string.IsNullOrEmpty(item.@string));
            }

            try {
                SubmitResult sr = ImplSmsSend.sendSms(
                    this,
                    ConfigOfSunrise.username, ConfigOfSunrise.password,
                    ConfigOfSunrise.submitURL,
                    da, sa, chi, mt,
                    ConfigOfSunrise.correlator,
                    ConfigOfSunrise.requestDeliveryReport,
                    sps.ToArray())[0];
                if(sr.messageInfo[0].submitResult == "OK") {
                    OzLogger.Log(LogSource, LogLevel.Information, "Message " + message.ID + " successfully sent. SMSC responded with: " + sr.messageInfo[0].submitResultDesc + ".");
                    string uid = sr.messageInfo[0].messageID;
                    OzSubmitReport hreport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, uid);
                    task.Message.AddSubmitReport(hreport);
                    return OzProcResult.Success;
                } else {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Message " + message.ID + " sending failed. SMSC responded with: " + sr.messageInfo[0].submitResultDesc + ".");
                    return OzProcResult.Failed;
                }
            } catch(Exception e) {
                OzLogger.Log(LogSource, LogLevel.Error, "Error occured while sending message " + message.ID + ". Submit Rejected. " + e.Message);
                return OzProcResult.Failed;
            }

        }

        private void delaySend() {
            if (lastSent.AddSeconds(ConfigOfSunrise.forceWaitMilliSeconds) > DateTime.Now) {
                OzLogger.Log(LogSource, LogLevel.Information, "Submit delay added. Interval: " + ConfigOfSunrise.forceWaitMilliSeconds + " ms.");
                waitEvent.Reset();
                waitEvent.WaitOne(ConfigOfSunrise.forceWaitMilliSeconds * 1000 + 1);
            }
            lock (objectLock) {
                subbmittedMessages = 0;
            }
            waitEvent.Set();
        }

        #endregion

        #region PerformConnect
        protected override void PerformConnect() {

            if (string.IsNullOrEmpty(ConfigOfSunrise.username) || string.IsNullOrEmpty(ConfigOfSunrise.password)) {
                OzLogger.Log(M.LogSource, LogLevel.Information, "The username and password connfig fields cannot be left empty.");
                CallOnDisconnected();
                return;
            }
            init();
#if PARLAYX_HOSTING
            receiveMessageHost.SetBaseaddress(ConfigOfSunrise.ReceiveMessageUrl);
            receiveNotificationHost.SetBaseaddress(ConfigOfSunrise.ReceiveNotificationUrl);
#endif
            List<string> keys = new List<string>() { ConfigOfSunrise.username, ConfigOfSunrise.TelephoneNumber, Regex.Replace(ConfigOfSunrise.TelephoneNumber, "[^0-9]", "") };
            foreach (string key in keys.Where(key => !Instances.ContainsKey(key))) {
                Instances.Add(key, this);
            }
#if PARLAYX_HOSTING
            receiveMessageHost.Start();
            receiveNotificationHost.Start();
#endif
            CallOnConnected();
        }

        private void init() {
#if PARLAYX_HOSTING
            receiveMessageHost = new OzWebServiceHost_notifySmsReception() { C = this };
            receiveNotificationHost = new OzWebServiceHost_notifySmsDeliveryReceipt() { C = this };
#endif
            Instance = this;
            if (Instances == null) {
                Instances = new Dictionary<string, OzC_SMSSunrise>();
            }
            waitEvent = new ManualResetEvent(true);
            objectLock = new object();
            subbmittedMessages = 0;
        }
        #endregion

        #region PerformDisconnect
        protected override void PerformDisconnect() {
#if PARLAYX_HOSTING
            receiveMessageHost.Stop();
            receiveNotificationHost.Stop();
#endif
            List<string> keys = new List<string>() { ConfigOfSunrise.username, ConfigOfSunrise.TelephoneNumber, Regex.Replace(ConfigOfSunrise.TelephoneNumber, "[^0-9]", "") };
            foreach (string key in keys.Where(key => Instances != null && Instances.ContainsKey(key))) {
                Instances.Remove(key);
            }

            CallOnDisconnected();
        }
        #endregion

        #region ConfigOfSunrise
        public OzConf_C_SMSSunrise ConfigOfSunrise {
            get {
                return (OzConf_C_SMSSunrise)Config;
            }
        }
        #endregion

        #region CreateDefaultConfig
        protected override void CreateDefaultConfig() {
            OzConf_C_SMSSunrise c = new OzConf_C_SMSSunrise();
            Config = c;
        }
        #endregion

        #region ConnectionMode
        public override OzConnectionMode ConnectionMode {
            get { return OzConnectionMode.SmsNet; }
        }
        #endregion

        #region ConfigDescription
        public override string ConfigDescription {
            get { return "Sunrise link at " + ConfigOfSunrise.submitURL; }
        }
        #endregion

        #region HandleOnUpdated
        protected override bool HandleOnUpdated(OzUpdateEventType type) {
            return base.HandleOnUpdated(type);
        }
        #endregion

        #region CreateName
        public override string CreateName(Type t) {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }
        #endregion
    }
}
