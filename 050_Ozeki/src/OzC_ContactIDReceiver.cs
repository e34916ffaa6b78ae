/*
 * Registers a SIP account on a softphone when connected, answers incoming calls and feeds their
 * audio through a Contact ID handler, whose decoded alarms are logged and written to Msg.Out.
 * PerformConnect starts registerAccount, and the registration state handler reports connected or
 * disconnected to the base class. An incoming call is answered, its Answered state wires the media
 * objects to it, and its Completed state unwires them. The softphone, phone line, call and media
 * objects are static, so every instance of this class shares them; they are created on first use
 * and reused for later calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki
{
    [OzA_NiceTypeName("Contact ID receiver")]
    [OzA_Icon("OzIcon_household/011-automation.svg")]
    [OzA_Description("This is a contact ID alarm notification receiver phone line", DescriptionTitle = "Alarm sources")]
    [DataContract(Name = "OzC_ContactIDReceiver", Namespace = "Ozeki")]
    public class OzC_ContactIDReceiver : OzC, IOzAlarmSource, IOzUpdateNotification
    {
        private const string configIDReceiver = "Contact ID receiver";
        /// <summary>
        /// Guards only the first creation of the shared Instance.
        /// </summary>
        private static readonly object _sync = new object();
        private bool _started;
        /// <summary>
        /// The one call whose audio is wired to the handler; shared by all instances and replaced
        /// by each new incoming call.
        /// </summary>
        static IPhoneCall _call;
        static PhoneCallAudioSender _phoneCallAudioSender;
        static PhoneCallAudioReceiver _phoneCallAudioReceiver;
        static MediaConnector _mediaConnector;
        static ContactIdHandler _contactIdHandler;
        /// <summary>
        /// Created once by createContactIDReceiverSoftphone and reused on every later registration.
        /// </summary>
        private static ISoftPhone _softphone;
        private static IPhoneLine _phoneLine;

        private static OzC_ContactIDReceiver _instance;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Casts Config directly, so it throws InvalidCastException if Config holds any other
        /// configuration type.
        /// </summary>
        private OzConf_SipAccount_ContactIDReceiver ConfigOfSIPAccount
        {
            get
            {
                return (OzConf_SipAccount_ContactIDReceiver)Config;
            }
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        protected override bool IsResetLogWhenCreated()
        {
            return false;
        }

        protected override void CreateDefaultConfig()
        {
            this.Config = createSIPAccountForContactIDReceiver();
        }

        /// <summary>
        /// Builds an active SIP account from fixed values; the config's ID is the shared
        /// configIDReceiver constant.
        /// </summary>
        private OzConf_SipAccount_ContactIDReceiver createSIPAccountForContactIDReceiver()
        {
            bool is_account_active = true;
            string alarmUsername = "1777", alarmPassword = "SIP_PASSWORD_PLACEHOLDER", alarmDisplayName = alarmUsername, alarmAuthenticationId = alarmUsername,
                alarmRegistrarServerAddress = "alarm-pbx.example";
            int alarmRegistrarServerPort = 5060;
            var sipAccount = new SIPAccount(is_account_active, alarmDisplayName, alarmUsername,
                alarmAuthenticationId, alarmPassword, alarmRegistrarServerAddress, alarmRegistrarServerPort);
            return new OzConf_SipAccount_ContactIDReceiver()
            {
                ID = configIDReceiver,
                Name = ID,
                Description = "This is the VoIP/SIP account for the softphone used to receive incoming calls from remote alarm systems",
                SipAccount = sipAccount
            };
        }

        /// <summary>
        /// Only starts registration; the component is reported connected later, when
        /// sipAccount_RegStateChanged sees RegistrationSucceeded.
        /// </summary>
        protected override void PerformConnect()
        {
            _started = true;
            StartReceive();
        }

        protected override void PerformDisconnect()
        {
            _started = false;
            StopReceive();
        }



        /// <summary>
        /// Converts the alarm to its value string, logs it to both this component's log and the
        /// alarm feature's log, then emits it through Msg.Out.
        /// </summary>
        private void sendNotificationToEngine(ContactIdNotificationEventArg e)
        {
            string rep = e.Alarm.ToValueString();

            OzLogger.Log(new[] { LogSource, OzFeatureAlarmAV.Instance.LogSource }, LogLevel.Info,
                "Sending report: " + rep);

            Msg.Out(rep);
        }

        /// <summary>
        /// Adds the event log and uninstall powers before the base class adds its own.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
            base.CreatePowers();
        }

        #region SIP/VoIP

        private void softphone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            // A new call replaces the shared reference. The media is shared, so a call still active
            // is hung up first, and its Completed tears down its media before the new call's is set
            // up; the active call itself, raised again to another receiver's handler, is left alone.
            if (_call == e.Item) return;
            if (_call != null && !_call.CallState.IsCallEnded())
                _call.HangUp();
            _call = e.Item;
            _call.CallStateChanged += contactIDReceiver_call_CallStateChanged;
            // Answering leads to the Answered state, which is where setupDevices wires the media
            // to this call.
            _call.Answer();
        }

        /// <summary>
        /// Only Answered and Completed act; every other state is just logged.
        /// </summary>
        private void contactIDReceiver_call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Contact ID receiver: call state " + e.State);
            if (e.State == CallState.Answered)
            {
                setupDevices();
            }
            if (e.State == CallState.Completed)
            {
                stopDevices();
            }
        }

        /// <summary>
        /// Audio runs from the call through the receiver into the handler, and from the handler
        /// through the sender back into the call. The media objects are created only on the first
        /// call and reused after that. Start runs last, after the wiring and the notification
        /// subscription are in place.
        /// </summary>
        private void setupDevices()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Contact ID receiver: setting up devices");
            createMediaConnector();
            createContactIDHandler();
            _phoneCallAudioReceiver.AttachToCall(_call);
            _phoneCallAudioSender.AttachToCall(_call);
            _mediaConnector.Connect(_contactIdHandler, _phoneCallAudioSender);
            _mediaConnector.Connect(_phoneCallAudioReceiver, _contactIdHandler);
            _contactIdHandler.ReceivedNotification += contactIdHandler_ReceivedNotification;
            _contactIdHandler.Start();
        }

        /// <summary>
        /// Reverses setupDevices but keeps the objects for the next call. Assumes setupDevices has
        /// run at least once, since the media objects are created only there.
        /// </summary>
        private void stopDevices()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Contact ID receiver: stopping devices");
            _contactIdHandler.ReceivedNotification -= contactIdHandler_ReceivedNotification;
            _phoneCallAudioReceiver.Detach();
            _phoneCallAudioSender.Detach();
            _mediaConnector.Disconnect(_contactIdHandler, _phoneCallAudioSender);
            _mediaConnector.Disconnect(_phoneCallAudioReceiver, _contactIdHandler);
            _contactIdHandler.Stop();
        }

        private void contactIdHandler_ReceivedNotification(object sender, ContactIdNotificationEventArg e)
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Contact ID receiver: alert received: " + e);
            sendNotificationToEngine(e);
        }

        private static void createContactIDHandler()
        {
            if (_contactIdHandler != null) return;
            _contactIdHandler = new ContactIdHandler();
        }

        /// <summary>
        /// The sender and receiver are created together with the connector, so the connector's null
        /// check guards all three.
        /// </summary>
        private static void createMediaConnector()
        {
            if (_mediaConnector != null) return;
            _mediaConnector = new MediaConnector();
            _phoneCallAudioSender = new PhoneCallAudioSender();
            _phoneCallAudioReceiver = new PhoneCallAudioReceiver();
        }

        public void StartReceive()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Registering SIP account");
            registerAccount();
        }

        private void StopReceive()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Unregistering SIP account");
            unregisterAccount();
        }


        /// <summary>
        /// Disables every codec the softphone offers, then re-enables payload type 8, leaving it as
        /// the only enabled codec.
        /// </summary>
        private static void createContactIDReceiverSoftphone()
        {
            if (_softphone != null) return;

            _softphone = SoftPhoneFactory.CreateSoftPhone(4800, 10000);
            foreach (var c in _softphone.Codecs)
            {
                _softphone.DisableCodec(c.PayloadType);
            }
            _softphone.EnableCodec(8);
        }



        /// <summary>
        /// Any exception is logged and not rethrown, so a failed registration leaves the component
        /// disconnected with no retry. The two handlers added here are the ones unregisterAccount
        /// removes.
        /// </summary>
        private void registerAccount()
        {
            createContactIDReceiverSoftphone();
            var sipAccount = ConfigOfSIPAccount.SipAccount;

            OzLogger.Log(LogSource, LogLevel.Info,
                "Contact ID receiver: registering SIP account " + sipAccount);
            try
            {
                _phoneLine = _softphone.CreatePhoneLine(sipAccount);
                _softphone.IncomingCall += softphone_IncomingCall;
                _phoneLine.RegistrationStateChanged += sipAccount_RegStateChanged;
                _softphone.RegisterPhoneLine(_phoneLine);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error,
                    "Contact ID receiver: error during SIP registration " + ex.Message);
            }
        }

        /// <summary>
        /// Returns quietly if no phone line was ever created. The line's handler is removed before
        /// the softphone check, so it is detached even if the softphone is missing.
        /// </summary>
        private void unregisterAccount()
        {
            try
            {
                if (_phoneLine == null) return;
                _phoneLine.RegistrationStateChanged -= sipAccount_RegStateChanged;

                if (_softphone == null) return;
                OzLogger.Log(LogSource, LogLevel.Info,
                    "Contact ID receiver: unregistering SIP account. ");
                _softphone.IncomingCall -= softphone_IncomingCall;
                _softphone.UnregisterPhoneLine(_phoneLine);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error,
                    "Contact ID receiver: error while unregistering phone line. " + ex.Message);
            }
        }

        /// <summary>
        /// Error and NotRegistered both report a disconnect and RegistrationSucceeded reports a
        /// connect; every other state is only logged.
        /// </summary>
        private void sipAccount_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            OzLogger.Log(LogSource, LogLevel.Info, "SIP account registration state: " + e.State);
            if ((e.State == RegState.Error) || (e.State == RegState.NotRegistered))
            {
                OzLogger.Log(LogSource,LogLevel.Warning, "Contact ID receiver: registration failed!");
                CallOnDisconnected();
            }

            if (e.State == RegState.RegistrationSucceeded)
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Contact ID receiver: registration success - Online!");
                CallOnConnected();
            }
        }


        #endregion

        /// <summary>
        /// Appends the Doc tab after whatever tabs the base class provides.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = base.GetTabs(r);
            tabs.Add(createTab_Doc());
            return tabs;
        }

        private OzProvidedTabPage createTab_Doc()
        {
            var gpc = new Page_ContactID_Docs();
            return new OzProvidedTabPage("Doc", gpc, null,
                OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// null check inside it makes sure concurrent first callers end up with a single instance.
        /// </summary>
        public static OzC_ContactIDReceiver Instance
        {
            get
            {
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                            _instance = new OzC_ContactIDReceiver();
                return _instance;
            }
        }

    }
}
