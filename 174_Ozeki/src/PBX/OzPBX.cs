/*
 * Extends the PBX base with this program's authentication, registration and listener handling.
 * Configuration supplies the RTP port range and the listened addresses at construction and on
 * Reinitialize. OnStart then binds each listener, waiting up to about ten seconds per address for
 * it to appear among the host's IP addresses. Authentication is handed to an
 * OzAuthenticationProvider set through SetAuthenticationProvider, and a successful login raises
 * OnLoginSuccessful. Extensions seen in calls and in authentication pass through converters that
 * can turn them into trunk or provider forms. Registrations are kept in the extension manager and
 * backed up, and StopGracefully closes active sessions before stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzPBX : PBXBase
    {
        private OzLogSource _logSource;
        private ICallManager _callManager;

        private List<OzTransportInfo> _listenedPorts;
        /// <summary>
        /// Returns a new list on every call: an empty one before any ports are set, otherwise a
        /// copy of the stored list, so enumerating it is not disturbed by later changes to that
        /// list.
        /// </summary>
        public IList<OzTransportInfo> ListenedPorts
        {
            get
            {
                if (_listenedPorts == null)
                {
                    return new List<OzTransportInfo>();
                }
                return _listenedPorts.ToList();
            }
        }

        private List<IOzExtensionConverter> _converters;
        private OzAuthenticationProvider _authProvider;

        /// <summary>
        /// The base takes the RTP port range and the authentication scheme. The listened addresses
        /// are only stored here; they are bound later by SetListenedPorts.
        /// </summary>
        public OzPBX(OzConf_Pbx_VoIP voipConfig, OzConf_Srv_Pbx srvConfig)
            : base(voipConfig.MinRtpPort, voipConfig.MaxRtpPort, authenticationScheme: srvConfig.AuthenticationScheme)
        {
            setListenerPorts(voipConfig);
            init();
        }

        public T GetPbxService<T>()  where T:class
        {
            return GetService<T>();
        }

        /// <summary>
        /// Replaces the stored listened addresses before handing the new RTP range to the base.
        /// </summary>
        internal void Reinitialize(OzConf_Pbx_VoIP config)
        {
            setListenerPorts(config);
            Reinitialize(config.MinRtpPort, config.MaxRtpPort);
        }

        private void setListenerPorts(OzConf_Pbx_VoIP config)
        {
            _listenedPorts = config.ListenedAddresses;
        }

        /// <summary>
        /// Takes the log source and call manager from their singletons and builds the converter
        /// chain in order, SIP trunk first and VoIP provider second. ConvertExtension uses the
        /// first converter that returns non-null. It also sets the configurator's authentication
        /// realm to the SIP phone realm.
        /// </summary>
        private void init()
        {
            _logSource = OzFeaturePBX.Instance.LogSource;
            _callManager = OzPbxCallManager.Instance;

            _converters = new List<IOzExtensionConverter>();
            _converters.Add(new OzSipTrunkConverter());
            _converters.Add(new OzVoipProviderConverter());
            GetService<IConfigurator>().Authentication_Realm = OzC_PbxExtension_SipPhone.PbxRealm;
        }

        /// <summary>
        /// An extension whose ID matches a connection that is an IOzPbxExtensionWithNumber counts
        /// as a local extension and is returned unchanged. Otherwise each converter is tried in
        /// list order and the first non-null result wins. If no converter matches, the original
        /// extension is returned.
        /// </summary>
        private IPBXSIPClient ConvertExtension(IPBXSIPClient extension)
        {
            if (OzConnectionManager.Instance.FirstOrDefault(
                    x => (x is IOzPbxExtensionWithNumber) && ((IOzPbxExtensionWithNumber) x).ExtensionID == extension.ExtensionID) != null)
            {
                return extension;
            }

            foreach (IOzExtensionConverter converter in _converters)
            {
                IPBXSIPClient converted = converter.ConvertExtension(extension);
                if (converted != null)
                {
                    return converted;
                }
            }
            return extension;
        }

        public void SetAuthenticationProvider(OzAuthenticationProvider authProvider)
        {
            _authProvider = authProvider;
        }

        /// <summary>
        /// When the extension converts to an outside line, that line's own AuthenticationRequired
        /// setting decides; any other extension falls back to the base behaviour.
        /// </summary>
        protected override bool OnAuthenticationRequired(ISIPExtension extension,
            RequestAuthenticationInfo requestAuthInfo)
        {
            var trunk = ConvertExtension(extension) as IOzSipOutsideLine;
            if (trunk != null)
            {
                return trunk.AuthenticationRequired;
            }
            return base.OnAuthenticationRequired(extension, requestAuthInfo);
        }

        /// <summary>
        /// Builds a SIP digest request from the auth info, with the digest response placed in the
        /// Password field, and passes it to the authentication feature. The synchronized request's
        /// Result is read as soon as Authenticate returns. A null Result, or any status other than
        /// UserSuccessfullyLoggedIn, gives a failed result that carries the result's error message
        /// when there is one.
        /// </summary>
        protected override AuthenticationResult OnAuthenticationRequest(ISIPExtension extension,
            RequestAuthenticationInfo requestAuthInfo)
        {
            if (_authProvider == null)
            {
                OzLogger.Log(_logSource, LogLevel.Error,
                    String.Format("Failed to authenticate extension: {0}, no authentication provider specified",
                        extension.AuthName));
                return new AuthenticationResult(false, "No authentication provider specified.");
            }
            
            var request = new OzAuthenticationRequestSynchronized();
            request.Request = new OzAuthenticationRequestSIP()
            {
                Username = requestAuthInfo.AuthName,
                Password = requestAuthInfo.Response,
                Method = requestAuthInfo.Method,
                Nonce = requestAuthInfo.Nonce,
                Uri = requestAuthInfo.Uri
            };
            OzFeatureAuthentication.Instance.Authenticate(_authProvider, request);
            if (request.Result == null || request.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                OzLogger.Log(_logSource, LogLevel.Error,
                    String.Format("Authentication failed with extension: {0} . Using authentication provider " + _authProvider,
                        extension.AuthName));
                return new AuthenticationResult(false, request.Result != null ? request.Result.ErrorMessage : "Authentication failed.");
            }

            return SuccessfulAuthentication(extension);
        }

        /// <summary>
        /// OnLoginSuccessful is raised before the success result goes back to the base, and the
        /// result is true whatever the handlers do.
        /// </summary>
        private AuthenticationResult SuccessfulAuthentication(ISIPExtension extension)
        {
            CallOnLoginSuccessful(extension);
            return new AuthenticationResult(true);
        }

        /// <summary>
        /// Logs the call first. If the owner is a SIP extension and the call lets its owner be set,
        /// the owner is swapped for its converted form before the base handles the request, so
        /// later handling sees the converted owner.
        /// </summary>
        protected override void OnCallRequestReceived(ISessionCall call)
        {
            logCall(call);

            if (call.Owner is ISIPExtension)
            {
                var oldOwner = call.Owner as ISIPExtension;
                var newOwner = ConvertExtension(oldOwner) as ISIPExtension;

                var setOwner = call as ISIPCallOwnerSetter;
                if (setOwner != null && newOwner != null)
                {
                    setOwner.SetOwner(newOwner);
                }
            }

            base.OnCallRequestReceived(call);
        }

        /// <summary>
        /// Logs only for client extensions that have their own log source; for any other owner it
        /// does nothing.
        /// </summary>
        private void logCall(ISessionCall call)
        {
            var client = call.Owner as ISIPClientExtension;
            if (client == null)
            {
                return;
            }

            OzLogSource logsource = client.GetLogsource();
            if (logsource == null)
            {
                return;
            }

            OzLogger.Log(logsource, LogLevel.Debug, String.Format("Incoming call from {0}, Dialed number: {1}, CallID: {2}", client.ExtensionID, call.DialInfo.Dialed, call.DialInfo.CallerID));
        }


        public event EventHandler<OzEventArgs<ISIPExtension>> OnLoginSuccessful;
        void CallOnLoginSuccessful(ISIPExtension extension)
        {
            OnLoginSuccessful.Raise(this, new OzEventArgs<ISIPExtension>(extension));
        }
        
        /// <summary>
        /// Binds each listened address in turn. The inner catch logs a failing address and moves on
        /// to the next one. The outer catch covers failures outside a single address, such as
        /// reading ListenedPorts.
        /// </summary>
        public void SetListenedPorts()
        {
            try
            {
                foreach (var transportInfo in ListenedPorts)
                {
                    try
                    {
                        setListenerAddress(transportInfo);
                    }
                    catch (Exception e)
                    {
                        OzLoggerAdvanced.LogException(_logSource, e, "Invalid address.");
                    }
                }
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
        }

        /// <summary>
        /// Polls the host's IPv4 and IPv6 addresses up to ten times, one second apart, until one
        /// matches the configured address; the warning is logged only on the first miss. Example:
        /// an address that never appears blocks the caller for about ten seconds, then an error is
        /// logged and the method returns without a listener. Because SetListenedPorts runs the
        /// addresses one after another, the waits of several missing addresses add up.
        /// </summary>
        private void setListenerAddress(OzTransportInfo transportInfo)
        {
            //check if address can be used as a listened IP address
            bool available = false;
            bool messageDisplayed = false;
            for (int i = 0; i < 10; ++i )
            {
                // Matching compares text, so the configured address must be written exactly as
                // IPAddress.ToString formats it.
                if (Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork || x.AddressFamily == AddressFamily.InterNetworkV6).FirstOrDefault(x => x.ToString() == transportInfo.ListenedAddress) != null)
                {
                    available = true;
                    break;
                }
                if(!messageDisplayed)
                {
                    messageDisplayed = true;
                    OzLogger.Log(_logSource, LogLevel.Warning, String.Format("Waiting for PBX listener address {0} to be reachable.", transportInfo.ListenedAddress));
                }
                Thread.Sleep(1000);
            }

            if (!available)
            {
                OzLogger.Log(_logSource, LogLevel.Error, "Invalid local address to listen, reason: address unreachable");
                return;
            }

            //setup listener
            OzLogger.Log(_logSource, LogLevel.Debug, "Setting up listener " + transportInfo.TransportType + "://" + transportInfo.ListenedAddress + ":" + transportInfo.Port);
            try
            {
                // A false return and an exception are both logged and not rethrown, so
                // SetListenedPorts still goes on to the remaining addresses.
                if (!SetListenPort(transportInfo.ListenedAddress, transportInfo.Port, transportInfo.TransportType))
                {
                    OzLogger.Log(_logSource, LogLevel.Error, "SIP transport layer could not start listener.");
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(_logSource, LogLevel.Debug, "Could not setup listener at " + transportInfo.TransportType + "://" + transportInfo.ListenedAddress + ":" + transportInfo.Port + ". Reason: " + e.Message);
            }
        }

        /// <summary>
        /// When TryAddExtension fails, the extension stored under the same ID is removed and the
        /// new one is added, so the latest registration replaces the earlier one. The extension is
        /// then backed up. Any exception gives InternalServerError instead of OK.
        /// </summary>
        protected override RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            try
            {
                string extensionId = extension.ExtensionID;
                OzLogger.Log(_logSource, LogLevel.Debug, String.Format("Registration request received. Username: {0} (remote address: {1}). [contact: {2}].", extensionId, extension.InstanceInfo.Transport.RemoteEndPoint, extension.InstanceInfo.Contact));
                
                if (!OzPbxExtensionManager.Instance.TryAddExtension(extension))
                {
                    var oldExtension = OzPbxExtensionManager.Instance.GetExtension(extension.ExtensionID);
                    OzPbxExtensionManager.Instance.TryRemoveExtension(oldExtension);
                    OzPbxExtensionManager.Instance.TryAddExtension(extension);
                }

                OzSipBackupService.Instance.BackupSingleExtension(extension);

                return new RegisterResult(RegisterStatus.OK);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
            
            return new RegisterResult(RegisterStatus.InternalServerError);
        }

        /// <summary>
        /// Removes the extension through the SIP-specific removal, then lets the base run. An
        /// exception is logged and the base call is skipped.
        /// </summary>
        protected override void OnRegisterTimedOut(ISIPExtension extension)
        {
            try
            {
                string extensionId = extension.ExtensionID;
                OzLogger.Log(_logSource, LogLevel.Debug, String.Format("Registration timed out. Username: {0} [contact: {1}]", extensionId, extension.InstanceInfo.Contact));
                OzPbxExtensionManager.Instance.TryRemoveSIPExtension(extension);
                base.OnRegisterTimedOut(extension);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
        }

        /// <summary>
        /// Removes the extension from the manager before the base handler runs. As with a timeout,
        /// an exception is logged and the base call is skipped.
        /// </summary>
        protected override void OnUnregisterReceived(ISIPExtension extension)
        {
            try
            {
                string extensionId = extension.ExtensionID;
                OzLogger.Log(_logSource, LogLevel.Debug, String.Format("Unregister request received. Username: {0} (remote address: {1}). [contact: {2}].", extensionId, extension.InstanceInfo.Transport.RemoteEndPoint, extension.InstanceInfo.Contact));
                OzPbxExtensionManager.Instance.TryRemoveExtension(extension);
                base.OnUnregisterReceived(extension);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
        }

        /// <summary>
        /// Listeners are bound first, which can block during the address waits in
        /// setListenerAddress. After that, a debug logger is set as the SIP message manipulator and
        /// the backup service starts.
        /// </summary>
        protected override void OnStart()
        {
            SetListenedPorts();
            SetSIPMessageManipulator(new OzSipMessageDebugLogger());
            OzSipBackupService.Instance.Start();
        }

        /// <summary>
        /// Only the backup service started in OnStart is stopped here.
        /// </summary>
        protected override void OnStop()
        {
            OzSipBackupService.Instance.Stop();
        }
        /// <summary>
        /// Calls are closed before the PBX is stopped. Because DropActiveCalls catches its own
        /// errors, Stop still runs when closing sessions fails; an exception from Stop is logged,
        /// not rethrown.
        /// </summary>
        public void StopGracefully()
        {
            try
            {
                DropActiveCalls();
                Stop();
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
        }

        /// <summary>
        /// A Close that throws ends the loop, so the remaining sessions are left open. The error is
        /// logged here and not passed on.
        /// </summary>
        private void DropActiveCalls()
        {
            try
            {
                var sessions = _callManager.ActiveSessions;
                OzLogger.Log(_logSource, LogLevel.Debug, String.Format("Dropping {0} active calls.", sessions.Count()));
                foreach (ISession session in sessions)
                {
                    session.Close();
                }
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            }
        }
    }
}
