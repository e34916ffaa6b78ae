/*
 * Connects a host SMS server to a web-service SMS provider. OnInit fills in the connection
 * description and creates the error reporter and the web service host. OnConfigure reads
 * credentials, URLs and timing settings and registers the instance in a static lookup. OnConnect
 * and OnDisconnect start and stop that host. OnSubmit sends text or binary messages through helper
 * classes and records each returned message ID with its send time, and OnPoll later prunes those
 * records. OnInit has to run before OnConfigure, because OnConfigure uses Instances and wshost,
 * which OnInit creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ozConnectionAPI;
using CyneTra;
using System.Security.Policy;

namespace prireFen
{
    public class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// Created on the first call to OnGetConfigformControl and reused after that.
        /// </summary>
        private PrireFenConfigForm configForm;

        public OzError MyError;

        /// <summary>
        /// Shared by every instance, with each key mapping to a connection. OnConfigure fills it,
        /// and the first instance to register a key keeps it.
        /// </summary>
        public static Dictionary<string, Main> Instances;
        public static Main DefaultConnection;

        private string username, password, submitUrl, submitWapUrl, receiveUrl;
        private int pollingInterval, maxMessageAge;
        private bool usePolling;
        /// <summary>
        /// Maps a message ID to the local time it was submitted. OnSubmit adds entries and OnPoll
        /// removes them.
        /// </summary>
        private readonly Dictionary<string, DateTime> submittedIDs = new Dictionary<string, DateTime>();

        private OzWebServiceHost wshost;

        public override Form OnGetConfigformControl() => configForm ?? (configForm = new PrireFenConfigForm());
        public override string OnGetConfigFormControlName() => "prireFen.prireFen_ConfigForm";

        public override void OnInit()
        {
            // Only the first instance to initialise creates the dictionary, so entries from
            // earlier instances are kept.
            if (Instances == null)
                Instances = new Dictionary<string, Main>();

            Description.ServiceProviderConnectionName = "Croatia, TMobile ParlayX Connection";
            Description.ServiceProviderConnectionDescription = "The TMobile ParlayX connection allows you to send SMS messages to cellphones through the ParlayX service provided by the Croatian mobile network operater T-Mobile. To use this service you need an account provided by thisservice provider.";

            Description.ServiceProviderProtocol = "TMobile";
            Description.ServiceProviderConnectionIcon80X56 = "parlayx.gif";
            Description.Page = "IP SMS connections, service provider specific (SMS)";
            Description.LicenceName = "TMC";
            Description.Order = 50;
            // MyError and wshost exist only when SmsServer is set, yet OnConfigure, OnConnect,
            // OnDisconnect, OnPoll and OnSubmit use them without checking.
            if (SmsServer != null)
            {
                MyError = new OzError(SmsServer.Logwriter);
                MyError.Report((int)OzErrorCode.Ip001_StartupParlayX);
                wshost = new OzWebServiceHost { MyError = MyError };
            }
        }

        public override string OnGetNiceName() => SmsServer.NiceName;

        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties p = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "UsernameHTTP", settings, "tmusername", error);
            username = p.GetStringParamValue;

            p = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordHTTP", settings, "tmpassword", error);
            password = p.GetStringParamValue;

            // - Specifies the URL of the SMS API
            p = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "SubmitURL", settings, "http://server.t-mobile.hr/parlay-server/services/SendSmsPort", error);
            submitUrl = p.GetStringParamValue;

            // - Specifies the URL of the SMS API
            p = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "SubmitWAPURL", settings, "http://server.t-mobile.hr/parlay-server/services/SendMessagePort", error);
            submitWapUrl = p.GetStringParamValue;

            p = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ReceiveURL", settings, "http://0.0.0.0:8081/SmsNotificationPort", error);
            receiveUrl = p.GetStringParamValue;

            p = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "usePolling", settings, error);
            usePolling = p.GetBoolParamValue;

            // Accepts 60 to 65535 and defaults to 120.
            var range = new ArrayList { 60, 65535 };
            p = OzValueValidator.CheckValue(SmsServer.Logwriter, "PollingInterval", settings, range, 120, true, true, false, OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
            pollingInterval = p.GetInt32ParamValue;

            // OnPoll reads this as seconds, so the default 60 * 60 keeps an unconfirmed message
            // tracked for one hour.
            range = new ArrayList { 90, 65535 };
            p = OzValueValidator.CheckValue(SmsServer.Logwriter, "maxMessageAge", settings, range, 60 * 60, true, true, false, OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
            maxMessageAge = p.GetInt32ParamValue;

            wshost.SetBaseaddress(receiveUrl);

            // With phone number "0991234" the keys are the username, "0991234" and "991234". A
            // number starting with "+" is unchanged by the pattern, because it strips only a
            // leading digit.
            var instanceKeys = new List<string>
            {
                username,
                SmsServer.PhoneNum,
                System.Text.RegularExpressions.Regex.Replace(SmsServer.PhoneNum, @"^[0-9]", "")
            };
            
            foreach (var key in instanceKeys)
            {
                // Checking first stops Add from throwing when two keys are equal or another
                // instance already holds one.
                if (!Instances.ContainsKey(key))
                    Instances.Add(key, this);
            }

            // The most recently configured instance becomes the default.
            DefaultConnection = this;

            usePolling = false;
        }

        public override bool SendSegmented() => false;

        public override int OnConnect()
        {
            if (usePolling) SmsServer.StartPolling(pollingInterval);
            // If the host fails to start, the message is logged and the connection reports not
            // connected without calling the base method.
            try
            {
                wshost.Start();
            }
            catch (Exception e)
            {
                SmsServer.Logwriter.Log(e.Message);
                return CONNSTATE_NOTCONNECTED;
            }
            return base.OnConnect();
        }

        public override void OnDisconnect()
        {
            // Stops polling based on the server's current state rather than the usePolling
            // setting.
            if (SmsServer.PollingEnabled) SmsServer.StopPolling();
            wshost.Stop();

            base.OnDisconnect();
        }

        public override void OnPoll()
        {
            // Keys are collected and removed after the loop, since a dictionary can't be changed
            // while it is being enumerated.
            var removeKeys = new List<string>();
            var now = DateTime.Now;
            
            foreach (var x in submittedIDs)
            {
                if (CheckStatus(x.Key))
                {
                    if (SmsServer.CanLogComm)
                        MyError.Report((int)OzErrorCode.Ip010_DelReceipt, "MSGID", x.Key);
                    removeKeys.Add(x.Key);
                }
                else if (x.Value.AddSeconds(maxMessageAge) < now)
                {
                    removeKeys.Add(x.Key);
                    if (SmsServer.CanLogComm)
                        MyError.Report((int)OzErrorCode.Ip009_ReceiptTimeOut, "MSGID", x.Key);
                }
            }

            foreach (var x in removeKeys)
                submittedIDs.Remove(x);
        }

        public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {
            string error;
            string messageId;

            // Encoded messages send UdhPlusUd to the WAP URL, and plain ones send MessageData to
            // the submit URL. A receiver "+385123" becomes "tel:385123".
            if (env.Encoded)
            {
                if (ParlayXImplSendBinarySms.SendBinaryMessage(this, submitWapUrl, username, password, env.Sender, "tel:" + env.Receiver.Replace("+", ""), env.UdhPlusUd, "", out messageId, out error))
                {
                    env.CallbackId = messageId;
                    // Add throws if the same message ID is already being tracked.
                    submittedIDs.Add(messageId, DateTime.Now);
                    return 0;
                }
            }
            else
            {
                if (ParlayXImplSendSms.SendSmsMessage(this, submitUrl, username, password, env.Sender, "tel:" + env.Receiver.Replace("+", ""), env.MessageData, "", out messageId, out error))
                {
                    env.CallbackId = messageId;
                    submittedIDs.Add(messageId, DateTime.Now);
                    return 0;
                }
            }

            // Both send paths report failure the same way: the helper's error text, the
            // temporarily blocked code and a return of 1. A return of 0 means the message was
            // sent.
            errorMessage = error;
            errorCode = (int)OzErrorCode.Ip091_TempBlocked;
            return 1;
        }

        /// <summary>
        /// Returns false for every ID, so OnPoll drops entries only when they exceed the age limit.
        /// </summary>
        public bool CheckStatus(string messageId) => false;
    }
}
