using System.Collections.Concurrent;
using System.Runtime.Serialization;
using Ozeki.Media;
using Ozeki.PBX;
using Ozeki.VoIP;

namespace Ozeki
{
    /// <summary>
    /// Base of the VoIP connections (PBX extensions, telephones). The VoIP type selector lists the
    /// types registered under it.
    /// </summary>
    [OzA_NiceTypeName("VoIP")]
    [DataContract(Name = "OzC_VoIP", Namespace = "Ozeki")]
    public abstract class OzC_VoIP : OzC
    {
    }

    /// <summary>
    /// Base of the VoIP telephone connections; the PBX finds one by its name as a phone number.
    /// A telephone is a softphone whose line registers its SIP account (ConfigOfConnection) at the
    /// PBX: it is connected while the line is registered, and each call put through to the line
    /// rings as an OzPhoneCall4ContentDelivery, kept in ActiveCalls by its call ID until it ends.
    /// </summary>
    [OzA_NiceTypeName("VoIP telephone")]
    [DataContract(Name = "OzC_TelephoneVoIP", Namespace = "Ozeki")]
    public abstract class OzC_TelephoneVoIP : OzC_VoIP
    {
        private ISoftPhone _softphone;
        private IPhoneLine _phoneLine;
        private ConcurrentDictionary<string, OzPhoneCall4ContentDelivery> _activeCalls;

        /// <summary>The calls of the telephone that have not ended, by call ID.</summary>
        protected ConcurrentDictionary<string, OzPhoneCall4ContentDelivery> ActiveCalls
        {
            get
            {
                if (_activeCalls == null)
                {
                    _activeCalls = new ConcurrentDictionary<string, OzPhoneCall4ContentDelivery>();
                }
                return _activeCalls;
            }
        }

        public OzConf_C_TelephoneVoIP ConfigOfConnection => (OzConf_C_TelephoneVoIP)Config;

        protected override void CreateDefaultConfig()
        {
            string number = OzPbxExtensionManager.CreateNextPhoneNumber();
            Config = new OzConf_C_TelephoneVoIP
            {
                SipAccount = new SIPAccount(true, number, number, number, "", "pbx.example", 5060),
                NAT = new NatConfiguration { AutoDetect = true }
            };
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Checks the account before the line registers: the PBX finds a telephone by its name as a
        /// phone number, so an account without a user name registers as the name.
        /// </summary>
        protected virtual void VerifyConfig()
        {
            if (string.IsNullOrEmpty(ConfigOfConnection.SipAccount.UserName))
            {
                ConfigOfConnection.SipAccount.UserName = Name;
            }
        }

        /// <summary>Whether a ringing call is told to the system as a RING system message.</summary>
        protected virtual bool SendControlMessages()
        {
            return true;
        }

        /// <summary>A call put through to the line rings (it is not answered here).</summary>
        protected virtual void SendMessage_Ring(OzPhoneCall call)
        {
            if (!SendControlMessages())
            {
                return;
            }

            var ring = new OzMessageSystem { Command = "RING" };
            var m = new OzMessage { FromAddress = call.CallerID, Text = ring.ToString() };
            m.Tags.AddTag("CallID", call.ID);
            Msg.Out(m);
        }

        /// <summary>The line's registration failed or ended while the telephone is to be connected.</summary>
        protected virtual void ConnectionLost()
        {
        }

        /// <summary>The line is registered.</summary>
        protected virtual void ConnectionSuccess()
        {
        }

        protected override void PerformConnect()
        {
            VerifyConfig();
            var account = ConfigOfConnection.SipAccount;
            OzLogger.Log(LogSource, LogLevel.Info, "Registering SIP account " + account + "...");
            if (_softphone == null)
            {
                _softphone = SoftPhoneFactory.CreateSoftPhone(5070, 10000, ConfigOfConnection.NAT);
                _softphone.IncomingCall += softphone_IncomingCall;
            }
            _phoneLine = _softphone.CreatePhoneLine(account);
            _phoneLine.RegistrationStateChanged += phoneLine_RegistrationStateChanged;
            _softphone.RegisterPhoneLine(_phoneLine);
        }

        protected override void PerformDisconnect()
        {
            var line = _phoneLine;
            _phoneLine = null;
            if (line != null)
            {
                line.RegistrationStateChanged -= phoneLine_RegistrationStateChanged;
                if (line.RegState == RegState.RegistrationSucceeded)
                {
                    _softphone.UnregisterPhoneLine(line);
                }
            }
            foreach (var call in ActiveCalls.Values)
            {
                call.Call.HangUp();
            }
            CallOnDisconnected();
        }

        private void phoneLine_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            if (sender != _phoneLine)
            {
                return;
            }
            OzLogger.Log(LogSource, LogLevel.Info, "SIP registration: " + e.State + " " + e.StatusCode + " " + e.ReasonPhrase);
            if (e.State == RegState.RegistrationSucceeded)
            {
                CallOnConnected();
                ConnectionSuccess();
            }
            else if (e.State == RegState.Error)
            {
                CallOnDisconnected();
                ConnectionLost();
            }
        }

        private void softphone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            var call = new OzPhoneCall4ContentDelivery(e.Item);
            ActiveCalls[call.ID] = call;
            call.OnCallFinished += (s, a) => ActiveCalls.TryRemove(call.ID, out _);
            SendMessage_Ring(call);
        }
    }
}
