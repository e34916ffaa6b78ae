/*
 * Wraps the SIP client of one VoIP provider as a PBX outside line of type "VoIPProvider". The
 * constructor copies inbound and outbound call mappings from the configuration onto the client,
 * listens for its registration state, and schedules a background job that raises
 * OnReregisterRequest. The first registration state change that is not a failure unschedules that
 * job. Close detaches from the client, unschedules the job and closes the base wrapper. All of
 * these steps share the per-instance _sync lock, and _closed stops any reregister request once
 * Close has run.
 */
using Ozeki.Network;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.PBX
{
    internal class OzVoipProviderOutsideLine : SIPClientWrapper, IOzVoipProviderExtension
    {
        public OzLogSource LogSource;
        private OzOutboundSipMapper _outboundSipMapper;
        private OzPbxOutsideLineConfig _config;
        private OzHeartBeatEntry _registrationEntry;
        /// <summary>
        /// Per-instance lock that guards _closed and the registration handling; it is not shared
        /// between lines.
        /// </summary>
        private object _sync;
        private bool _closed;

        public bool Closing;

        public string LineId { get; private set; }

        public override string ExtensionID => LineId;
        public override string Type => "VoIPProvider";

        public bool AuthenticationRequired => false;
        public IEnumerable<string> GetPhoneNumbers()
        {
            return new List<string>();
        }

        public event EventHandler OnReregisterRequest;

        public OzVoipProviderOutsideLine(OzPbxOutsideLineConfig config, ISIPClientExtension sipClient) : base(sipClient)
        {
            _sync = new object();
            
            LineId = CyneTraStrings.GetUsername(config.LineID);
            LogSource = config.LogSource;

            _config = config;
            init();

            // Schedules Reregister on the CPU background thread with a one-minute time span. The
            // returned entry is kept so UnscheduleRegistration can cancel it.
            _registrationEntry = OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule(
                "OzVoipProviderOutsideLine/OzVoipProviderOutsideLine",
                () => Reregister(),
                TimeSpan.FromMinutes(1),
                false);
        }

        private void init()
        {
            if (_config == null)
            {
                return;
            }

            _outboundSipMapper = new OzOutboundSipMapper();
            _outboundSipMapper.Mappings = _config.OutboundMapping;
            // Unlike the trunk line, the gateway address is the host alone, and the mapper also
            // carries the account's user and register names.
            _outboundSipMapper.GatewayAddress = _config.SipAccount.DomainServerHost;
            _outboundSipMapper.UserName = _config.SipAccount.UserName;
            _outboundSipMapper.AuthName = _config.SipAccount.RegisterName;
            _outboundSipMapper.LineID = _config.LineID;

            SIPClient.BaseConfig.InboundCallMapping = _config.InboundMapping.ToInboundCallMapping();
            // The outbound mapper is installed on the client itself, so outgoing calls on this
            // line are mapped through it.
            SIPClient.BaseConfig.OutboundCallMapping = _outboundSipMapper;

            SIPClient.RegistrationStateChanged += SipClient_RegistrationStateChanged;
        }

        private void Reregister()
        {
            // The unlocked check skips the lock cheaply after Close. The second check, under
            // _sync, stops a request that raced with Close from being raised after it.
            if (_closed)
            {
                return;
            }

            lock (_sync)
            {
                if (_closed)
                {
                    return;
                }

                CallOnReregister();
            }
        }

        private void CallOnReregister()
        {
            OnReregisterRequest.Raise(this, EventArgs.Empty);
        }

        private void SipClient_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            lock (_sync)
            {
                // A failure is only logged and leaves the reregister job scheduled; any other
                // state stops the job.
                if (e.State == RegState.RegistrationFailed)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, $"{ExtensionID} registration state changed to: {e.Error} ({e.ReasonPhrase})");
                }
                else
                {
                    OzLogger.Log(LogSource, LogLevel.Info, $"{ExtensionID} registration state changed to: {e.State}");
                    UnscheduleRegistration();
                }
            }
        }

        private void UnscheduleRegistration()
        {
            if (_registrationEntry == null)
            {
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadCPUSync.Unschedule(_registrationEntry);
        }

        public override void Close()
        {
            if (_closed)
            {
                return;
            }

            lock (_sync)
            {
                if (_closed)
                {
                    return;
                }

                OzLogger.Log(LogSource, LogLevel.Information, "Closed.");
                // Set under the lock before anything is torn down, so a concurrent Reregister or a
                // second Close sees it and returns.
                _closed = true;

                if (SIPClient != null)
                {
                    // Detaching keeps the client's later state changes from reaching this closed
                    // wrapper.
                    SIPClient.RegistrationStateChanged -= SipClient_RegistrationStateChanged;
                }

                Closing = false;
                UnscheduleRegistration();
                base.Close();
            }
        }

        public AuthenticationResult CheckPassword(RequestAuthenticationInfo authInfo)
        {
            return new AuthenticationResult();
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // For register name R, host H and port 5060 this gives "VoIPProviderOutside line
            // (R@H:5060)"; without a config only the first part is returned.
            stringBuilder.Append($"{Type}Outside line");
            if (_config != null)
            {
                stringBuilder.Append(
                    $" ({_config.SipAccount.RegisterName}@{_config.SipAccount.DomainServerHost}:{_config.SipAccount.DomainServerPort})");
            }

            return stringBuilder.ToString();
        }
    }
}
