// Stand-in for the absent VoIP SDK: the PBX base the phone system's PBX derives from, its SIP
// extensions and configurator. Registration and call routing run on SIPServerCore (Sip/):
// REGISTER with a digest challenge checked by the PBX's authentication hooks, INVITE/ACK/BYE/
// CANCEL proxied between the registered phones, each call request kept as a session.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ozeki.Common;
using System.Net;
using System.Threading;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>Where and how a registered phone is reached.</summary>
    public class SIPUAInstanceInfo
    {
        public SIPUAInstanceInfo() { }

        public SIPUAInstanceInfo(SIPAddress identity, SIPAddress contact) { Identity = identity; Contact = contact; }

        public SIPClientID ClientID { get; protected set; }
        public SIPAddress Identity { get; set; }
        public SIPAddress Contact { get; set; }
        public TransportInfo Transport { get; set; }
        public string UserAgent { get; set; }
        public RegInfo RegInfo { get; set; }
    }

    public class RegInfo
    {
        public RegState State { get; set; }
        public int Expires { get; set; }
        public DateTime? LastRegisterDate { get; set; }
    }

    /// <summary>A SIP user agent of the PBX (extension, trunk or client line).</summary>
    public interface IUserAgentInstance
    {
    }

    public interface ISIPClientCommon
    {
        SIPUAInstanceInfo InstanceInfo { get; }
    }

    public interface ISIPExtension : IPBXSIPClient
    {
        string AuthName { get; }
        SIPClientID ClientID { get; }
    }

    public interface ISIPClientExtension : ISIPExtension
    {
        OzLogSource GetLogsource();
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
    }

    /// <summary>A phone registered at the PBX (or asking to).</summary>
    public class SIPExtension : ISIPExtension
    {
        public string ExtensionID { get; private set; }
        public string AuthName { get; private set; }
        public string Type { get { return "SIP"; } }
        public SIPUAInstanceInfo InstanceInfo { get; private set; }
        public SIPClientID ClientID { get; private set; }
        public int Expires { get; set; }
        public DateTime LastRegisterDate { get; set; }
        public IOptionsManager Options { get { return null; } }
        public ISIPConfiguration BaseConfig { get; private set; }
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get; private set; }
        public InboundCallHeaderMapper InboundCallHeaderMapper { get; private set; }
        int _cseq;

        public SIPExtension(string extensionID, string authName, SIPUAInstanceInfo instanceInfo)
        {
            ExtensionID = extensionID;
            AuthName = authName ?? extensionID;
            InstanceInfo = instanceInfo;
            ClientID = new SIPClientID(instanceInfo.Transport, instanceInfo.Identity, AuthName);
            BaseConfig = new SIPExtensionConfiguration { TransportType = instanceInfo.Transport == null ? TransportType.Udp : instanceInfo.Transport.TransportType, InboundCallMapping = new InboundCallHeaderMapping() };
            OutboundCallHeaderMapper = new OutboundCallHeaderMapper();
            InboundCallHeaderMapper = new InboundCallHeaderMapper { Mapping = BaseConfig.InboundCallMapping };
        }

        /// <summary>The user at the phone's contact address.</summary>
        public SIPAddress GetDialInfoSIPAddress(string userID)
        {
            var at = InstanceInfo.Contact ?? InstanceInfo.Identity;
            return new SIPAddress(userID, at == null ? null : at.HostPort);
        }

        public T GetManager<T>() where T : class { return null; }

        public int GetNextCSeq() { return Interlocked.Increment(ref _cseq); }

        public SIPAddress GetRequestURI(InternalDialInfo dialedInfo)
        {
            if (dialedInfo.SIPDialed != null) return dialedInfo.SIPDialed;
            return GetDialInfoSIPAddress(dialedInfo.Dialed);
        }

        // Calls to a registered phone are proxied to its contact by the SIP core.
        public void OnCalled(ISessionCall call, ISessionCall caller) { }

        /// <summary>A request comes from this phone when it arrives from the phone's address.</summary>
        public bool Recognize(Request req)
        {
            return req.TransportInfo != null && req.TransportInfo.Equals(InstanceInfo.Transport);
        }

        /// <summary>The extension of a request: To of a REGISTER, From of other requests.</summary>
        public static SIPExtension FromRequest(Request request)
        {
            var party = request.RequestLine.Method.Type == MethodType.Register ? request.To : request.From;
            var contact = request.GetHeader<Contact>();
            var info = RequestAuthenticationInfo.FromRequest(request);
            var instance = new SIPUAInstanceInfo
            {
                Identity = party.ToSIPAddress(),
                Contact = contact != null && contact.ContactParam.Count > 0 ? contact.ContactParam[0].Address.ToSIPAddress() : null,
                Transport = request.TransportInfo,
                UserAgent = request.GetHeaderValue("User-Agent")
            };
            return new SIPExtension(party.Address.User, info != null ? info.AuthName : null, instance);
        }

        public virtual void OnMessageReceived(Message message) { }

        public override string ToString() { return ExtensionID + "@" + InstanceInfo.Transport; }
    }

    public class AuthInfo
    {
        public string AuthName { get; set; }
        public string Password { get; set; }

        public AuthInfo() { }

        public AuthInfo(string authName, string password) { AuthName = authName; Password = password; }
    }

    /// <summary>A message passed to a manipulator: the text and where it goes or came from.</summary>
    public class MessageModifierInfo
    {
        public string Message { get; set; }
        public TransportInfo Transport { get; set; }
        public bool Incoming { get; set; }
    }

    public class PreparedExtensionHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Sees (and may replace, by returning non-null text) each SIP message.</summary>
    public interface ISIPMessageManipulator
    {
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);
        IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo);
    }

    public class Endpoint
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public TransportType TransportType { get; set; }
        public TransportType Transport { get { return TransportType; } }

        public Endpoint() { }

        public Endpoint(string address, TransportType transportType, int port)
        {
            Address = address; TransportType = transportType; Port = port;
        }
    }

    public interface IExtensionContainer
    {
        bool TryAddExtension(IExtensionBase extension);
        bool TryRemoveExtension(IExtensionBase extension);
        IExtensionBase GetExtension(string extensionID);
        List<IExtensionBase> GetExtensions();
    }

    public interface ISIPExtensionRegisterContainer
    {
        bool TryAddExtension(SIPClientID key, ISIPExtension client);
        bool TryRemoveExtension(SIPClientID key);
        bool Contains(SIPClientID key);
        ISIPExtension GetExtension(SIPClientID key, bool tryRemoteFirst = true);
        ICollection<ISIPExtension> GetAllExtensions();
        IEnumerable<ISIPExtension> GetExtensions(SIPAddress user);
        void ClearExtensionRegistrations();
    }

    public interface IBindingsContainer
    {
        int GetBindingsCount(SIPAddress identity);
        IEnumerable<ISIPExtension> GetBindings(SIPAddress identity);
    }

    /// <summary>The PBX's settings the program reads and changes.</summary>
    public interface IConfigurator : INotifyPropertyChanged
    {
        string Authentication_Realm { get; set; }
        int Authentication_NonceExpirationTime { get; set; }
        string Authentication_UnauthWarningMessage { get; set; }
        int Registration_DefaultExpireTime { get; set; }
        string Server_UserAgentName { get; set; }
        string SDP_SessionName { get; set; }
        int SessionTimerInterval { get; set; }
        int NatQueryInterval { get; set; }
        SRTPMode SRTPMode { get; set; }
        IEnumerable<Endpoint> ListenedEndpoints { get; }
        IEnumerable<CodecInfo> Codecs { get; }
        void EnableCodec(int payloadType);
        void DisableCodec(int payloadType);
        VideoQuality VideoEncoderQuality { get; set; }
        NatConfiguration NatConfiguration { get; set; }
        List<CertificateInfo> Certificates { get; set; }
    }

    public class Configurator : IConfigurator
    {
        public event PropertyChangedEventHandler PropertyChanged;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly Func<IEnumerable<Endpoint>> _endpoints;

        public Configurator(Func<IEnumerable<Endpoint>> endpoints)
        {
            _endpoints = endpoints;
            Authentication_Realm = "pbx";
            Authentication_NonceExpirationTime = 300;
            Registration_DefaultExpireTime = 3600;
            Server_UserAgentName = "PBX";
            SDP_SessionName = "-";
            SessionTimerInterval = 1800;
            NatQueryInterval = 60;
        }

        T Get<T>(string name) { object v; return _values.TryGetValue(name, out v) ? (T)v : default(T); }

        void Set<T>(string name, T value)
        {
            _values[name] = value;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public string Authentication_Realm { get { return Get<string>("Authentication_Realm"); } set { Set("Authentication_Realm", value); } }
        public int Authentication_NonceExpirationTime { get { return Get<int>("Authentication_NonceExpirationTime"); } set { Set("Authentication_NonceExpirationTime", value); } }
        public string Authentication_UnauthWarningMessage { get { return Get<string>("Authentication_UnauthWarningMessage"); } set { Set("Authentication_UnauthWarningMessage", value); } }
        public int Registration_DefaultExpireTime { get { return Get<int>("Registration_DefaultExpireTime"); } set { Set("Registration_DefaultExpireTime", value); } }
        public string Server_UserAgentName { get { return Get<string>("Server_UserAgentName"); } set { Set("Server_UserAgentName", value); } }
        public string SDP_SessionName { get { return Get<string>("SDP_SessionName"); } set { Set("SDP_SessionName", value); } }
        public int SessionTimerInterval { get { return Get<int>("SessionTimerInterval"); } set { Set("SessionTimerInterval", value); } }
        public int NatQueryInterval { get { return Get<int>("NatQueryInterval"); } set { Set("NatQueryInterval", value); } }
        public SRTPMode SRTPMode { get { return Get<SRTPMode>("SRTPMode"); } set { Set("SRTPMode", value); } }
        public IEnumerable<Endpoint> ListenedEndpoints { get { return _endpoints(); } }
        public VideoQuality VideoEncoderQuality { get { return Get<VideoQuality>("VideoEncoderQuality"); } set { Set("VideoEncoderQuality", value); } }
        public NatConfiguration NatConfiguration { get { return Get<NatConfiguration>("NatConfiguration"); } set { Set("NatConfiguration", value); } }
        public List<CertificateInfo> Certificates { get { return Get<List<CertificateInfo>>("Certificates"); } set { Set("Certificates", value); } }

        /// <summary>G.711 mu-law and A-law and RFC 4733 telephone events (what the SDP offer holds).</summary>
        readonly List<CodecInfo> _codecs = new List<CodecInfo>
        {
            new CodecInfo(0, "PCMU", 8000, CodecMediaType.Audio),
            new CodecInfo(8, "PCMA", 8000, CodecMediaType.Audio),
            new CodecInfo(101, "telephone-event", 8000, CodecMediaType.Audio)
        };

        /// <summary>
        /// Only these three codecs are listed and can be switched, while the SDK's configurator
        /// lists many more audio and video codecs.
        /// </summary>
        public IEnumerable<CodecInfo> Codecs { get { lock (_codecs) return _codecs.ToList(); } }

        public void EnableCodec(int payloadType) { SetCodec(payloadType, true); }

        public void DisableCodec(int payloadType) { SetCodec(payloadType, false); }

        void SetCodec(int payloadType, bool enabled)
        {
            lock (_codecs) foreach (var c in _codecs.Where(c => c.PayloadType == payloadType)) c.Enabled = enabled;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Codecs"));
        }
    }

    /// <summary>Constructors of the PBX's parts that the program provides.</summary>
    public static class PBXDependencyGraph
    {
        public static Func<DependencyContainer, ICallManager> CallManagerConstructor;
        public static Func<IExtensionContainer> ExtensionContainerConstructor;
        public static Func<ISIPExtensionRegisterContainer> SIPExtensionRegisterContainerConstructor;
        public static Func<DependencyContainer, SIPBackupManager> SipBackupManagerConstructor;
        public static Func<DependencyContainer, ExtensionManager> ExtensionFactoryConstructor;
        /// <summary>Given the call manager once it is made (the program follows its sessions).</summary>
        public static Action<ICallManager> ActiveCallsManagerConstructor;
    }

    /// <summary>
    /// The SIP PBX: listens on the ports it is given, registers phones (digest authentication
    /// through the hooks), proxies their calls and keeps each call request as a session of its
    /// call manager. Derived classes decide through the On* hooks.
    /// </summary>
    public abstract class PBXBase
    {
        readonly SIPServerCore _core = new SIPServerCore();
        readonly DependencyContainer _container = new DependencyContainer();
        readonly Dictionary<string, SIPSessionCall> _calls = new Dictionary<string, SIPSessionCall>();
        ISIPMessageManipulator _manipulator;
        int _minRtpPort, _maxRtpPort;

        protected PBXBase(int minPortRange, int maxPortRange, AuthenticationScheme authenticationScheme = AuthenticationScheme.MD5)
        {
            _minRtpPort = minPortRange;
            _maxRtpPort = maxPortRange;
            _core.Scheme = authenticationScheme;
            var configurator = new Configurator(() => _core.LocalEndPoints.Select(e => new Endpoint { Address = e.Address.ToString(), Port = e.Port, TransportType = TransportType.Udp }));
            _container.AddDependency<IConfigurator>(() => configurator, true);
            _container.AddDependency<SIPServerCore>(() => _core, true);
            var callManager = PBXDependencyGraph.CallManagerConstructor != null ? PBXDependencyGraph.CallManagerConstructor(_container) : new CallManager(_container);
            // A call manager made before this PBX (by the PBX feature, or for an earlier PBX) finds this PBX's parts.
            if (callManager is CallManager made) made.Container = _container;
            _container.AddDependency<ICallManager>(() => callManager, true);
            if (PBXDependencyGraph.ActiveCallsManagerConstructor != null) PBXDependencyGraph.ActiveCallsManagerConstructor(callManager);
            if (PBXDependencyGraph.ExtensionContainerConstructor != null)
            {
                var extensions = PBXDependencyGraph.ExtensionContainerConstructor();
                _container.AddDependency<IExtensionContainer>(() => extensions, true);
            }
            if (PBXDependencyGraph.ExtensionFactoryConstructor != null)
            {
                var extensionFactory = PBXDependencyGraph.ExtensionFactoryConstructor(_container);
                _container.AddDependency<IExtensionFactory>(() => extensionFactory, true);
            }
            if (PBXDependencyGraph.SIPExtensionRegisterContainerConstructor != null)
            {
                var registrations = PBXDependencyGraph.SIPExtensionRegisterContainerConstructor();
                _container.AddDependency<ISIPExtensionRegisterContainer>(() => registrations, true);
            }
            if (PBXDependencyGraph.SipBackupManagerConstructor != null)
            {
                var backup = PBXDependencyGraph.SipBackupManagerConstructor(_container);
                _container.AddDependency<SIPBackupManager>(() => backup, true);
            }

            var callManagerExtensions = new CallManagerExtensions();
            _container.AddDependency<ICallManagerExtensions>(() => callManagerExtensions, true);
            var factory = new PBXCallFactory(this);
            _container.AddDependency<IPBXCallFactory>(() => factory, true);

            _core.AuthenticationRequired = (user, request) => OnAuthenticationRequired(SIPExtension.FromRequest(request), RequestAuthenticationInfo.FromRequest(request));
            _core.Authenticate = (info, request) => OnAuthenticationRequest(SIPExtension.FromRequest(request), info);
            _core.Registered = HandleRegistered;
            _core.Unregistered = reg => OnUnregisterReceived(ToExtension(reg));
            _core.RegistrationTimedOut = reg => OnRegisterTimedOut(ToExtension(reg));
            _core.CallRequested = HandleCallRequest;
            _core.IncomingCall = HandleAppCall;
            _core.ResponseForwarded = HandleResponse;
            _core.RequestForwarded = HandleRequest;
            _core.MessageTrace = Trace;
        }

        internal SIPServerCore Core { get { return _core; } }

        public int MinRtpPort { get { return _minRtpPort; } }
        public int MaxRtpPort { get { return _maxRtpPort; } }

        public void Start()
        {
            _core.Realm = GetService<IConfigurator>().Authentication_Realm;
            OnStart();
        }

        public void Stop()
        {
            OnStop();
            _core.Stop();
        }

        protected void Reinitialize(int minPortRange, int maxPortRange)
        {
            _minRtpPort = minPortRange;
            _maxRtpPort = maxPortRange;
        }

        protected T GetService<T>() where T : class
        {
            try { return _container.Resolve<T>(); }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>Opens a listener; only UDP is carried.</summary>
        protected bool SetListenPort(string address, int port, TransportType transportType)
        {
            // Any transport but UDP is refused with false and nothing is opened, while the SDK's
            // PBX can also listen on TCP and TLS.
            if (transportType != TransportType.Udp) return false;
            _core.Realm = GetService<IConfigurator>().Authentication_Realm;
            _core.Listen(new IPEndPoint(IPAddress.Parse(address), port));
            return true;
        }

        protected void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        void Trace(SIPMessage message, bool incoming)
        {
            var m = _manipulator;
            if (m == null) return;
            var info = new MessageModifierInfo { Message = message.ToString(), Transport = message.TransportInfo, Incoming = incoming };
            if (incoming) m.ModifyIncomingMessage(info); else m.ModifyOutgoingMessage(info);
        }

        protected virtual bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            return true;
        }

        protected virtual AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo)
        {
            return new AuthenticationResult(false, "No authentication.");
        }

        protected virtual RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires)
        {
            return new RegisterResult(RegisterStatus.OK);
        }

        protected virtual void OnRegisterTimedOut(ISIPExtension extension) { }

        protected virtual void OnUnregisterReceived(ISIPExtension extension) { }

        /// <summary>Keeps the call request as a session of the call manager.</summary>
        protected virtual void OnCallRequestReceived(ISessionCall call)
        {
            var callManager = GetService<ICallManager>();
            if (callManager != null) callManager.RouteCall(call);
        }

        protected virtual void OnStart() { }

        protected virtual void OnStop() { }

        static SIPExtension ToExtension(SIPRegistration reg)
        {
            var instance = new SIPUAInstanceInfo
            {
                Identity = reg.AddressOfRecord.ToSIPAddress(), Contact = reg.Contact.ToSIPAddress(), Transport = reg.Transport, UserAgent = reg.UserAgent ?? string.Empty,
                RegInfo = new RegInfo { State = RegState.RegistrationSucceeded, Expires = reg.Expires, LastRegisterDate = DateTime.Now }
            };
            return new SIPExtension(reg.User, reg.AuthName, instance) { Expires = reg.Expires, LastRegisterDate = DateTime.Now };
        }

        bool HandleRegistered(SIPRegistration reg)
        {
            var extension = ToExtension(reg);
            var result = OnRegisterReceived(extension, extension.InstanceInfo.Identity, reg.Expires);
            if (result == null || result.Status != RegisterStatus.OK) return false;
            var registrations = GetService<ISIPExtensionRegisterContainer>();
            if (registrations != null)
            {
                registrations.TryRemoveExtension(extension.ClientID);
                registrations.TryAddExtension(extension.ClientID, extension);
            }
            return true;
        }

        bool HandleCallRequest(Request request)
        {
            // A number without a registered phone may be an app of the PBX (HandleAppCall).
            if (_core.GetBindings(request.RequestLine.Uri.User ?? "").Count == 0) return true;
            var caller = SIPExtension.FromRequest(request);
            var call = new SIPSessionCall(request.CallID, caller, new DialInfo(request.RequestLine.Uri.User, caller.ExtensionID, request.From.DisplayName));
            lock (_calls) _calls[request.CallID] = call;
            call.CallStateChanged += (s, e) => { if (e.State.IsCallEnded()) lock (_calls) _calls.Remove(call.CallID); };
            OnCallRequestReceived(call);
            return true;
        }

        void HandleRequest(Request request)
        {
            SIPSessionCall call;
            lock (_calls) _calls.TryGetValue(request.CallID ?? "", out call);
            if (call == null) return;
            if (request.RequestLine.Method.Type == MethodType.Bye) call.SetState(CallState.Completed);
            else if (request.RequestLine.Method.Type == MethodType.Cancel) call.SetState(CallState.Cancelled);
        }

        /// <summary>
        /// A call to an extension of the PBX itself (IVR, voicemail, echo test ...): the PBX
        /// answers it as the app's call leg and hands it to the app.
        /// </summary>
        bool HandleAppCall(Request request, SIPServerDialog dialog)
        {
            var extensions = GetService<IExtensionContainer>();
            var app = extensions == null ? null : extensions.GetExtension(request.RequestLine.Uri.User ?? "") as IExtension;
            if (app == null) return false;
            var caller = SIPExtension.FromRequest(request);
            var dialInfo = new DialInfo(request.RequestLine.Uri.User, caller.ExtensionID, request.From.DisplayName);
            int span = Math.Max(1, (_maxRtpPort - _minRtpPort) / 2);
            int port = _minRtpPort + 2 * (System.Threading.Interlocked.Increment(ref _appCalls) % span);
            var call = new PBXIncomingCall(dialog, app, dialInfo, port, _maxRtpPort) { Caller = caller };
            var callManager = GetService<ICallManager>();
            if (callManager != null) callManager.RouteCall(call);
            var callParams = new IncomingCallParams { SourceInitialDialInfo = dialInfo };
            callParams.SessionIds.SessionId = call.CallID;
            // The app takes the call before it rings: the apps answer on its Ringing state.
            app.OnCalled(call, callParams);
            dialog.Ringing();
            call.SetRinging();
            return true;
        }

        int _appCalls;

        /// <summary>The callee's answers passing back to the caller move the caller's call state.</summary>
        void HandleResponse(Response response)
        {
            var cseq = response.CSeq;
            if (cseq == null || response.CallID == null) return;
            SIPSessionCall call;
            lock (_calls) _calls.TryGetValue(response.CallID, out call);
            if (call == null) return;
            if (cseq.Method.Type == MethodType.Invite)
            {
                if (response.StatusCode == 180 || response.StatusCode == 183) call.SetState(CallState.Ringing);
                else if (response.StatusCode >= 200 && response.StatusCode < 300) call.SetState(CallState.InCall);
                else if (response.StatusCode == 486 || response.StatusCode == 600) call.SetState(CallState.Busy);
                else if (response.StatusCode == 487) call.SetState(CallState.Cancelled);
                else if (response.StatusCode == 404) call.SetState(CallState.NotFound);
                else if (response.StatusCode >= 300) call.SetState(CallState.Rejected);
            }
            else if (cseq.Method.Type == MethodType.Bye && response.StatusCode >= 200)
                call.SetState(CallState.Completed);
        }
    }

    /// <summary>A call request of a phone proxied by the PBX, with its state from the answers seen.</summary>
    public class SIPSessionCall : ISessionCall, ISIPCallOwnerSetter
    {
        CallState _state = CallState.Setup;

        public string CallID { get; private set; }
        public IExtensionBase Owner { get; private set; }
        public DialInfo DialInfo { get; private set; }
        public string ExtensionID { get { return Owner.ExtensionID; } }
        public bool IsIncoming { get { return true; } }
        public bool IsAnswered { get; private set; }
        public string CallerIDAsCaller { get { return DialInfo.CallerID; } }
        public CallState CallState { get { return _state; } }
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public CallMediaInfo Media { get; private set; }
#pragma warning disable 67 // DTMF and transfers travel between the phones of a proxied call
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
#pragma warning restore 67
        public void StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode) { }
        public void StopDTMFSignal(DtmfNamedEvents signal) { }

        public SIPSessionCall(string callID, IExtensionBase owner, DialInfo dialInfo)
        {
            CallID = callID;
            Owner = owner;
            DialInfo = dialInfo;
            Media = new CallMediaInfo();
        }

        public void SetOwner(ISIPExtension owner) { Owner = owner; }

        internal void SetState(CallState state)
        {
            var prev = _state;
            if (prev == state || prev.IsCallEnded()) return;
            if (state.IsInCall()) IsAnswered = true;
            _state = state;
            if (CallStateChanged != null) CallStateChanged(this, new CallStateChangedArgs(prev, state));
        }

        // The phones end proxied calls themselves (BYE/CANCEL pass through the PBX).
        public void HangUp() { SetState(CallState.Completed); }
        /// <summary>
        /// Answer, Hold, Unhold, Forward and the transfers do nothing here, and Reject only moves
        /// the state without sending a response, while the SDK's calls send the matching SIP
        /// messages to the phone.
        /// </summary>
        public void Answer() { }
        public void Answer(CallType callType) { Answer(); }
        public void Reject() { SetState(CallState.Rejected); }
        public void Hold() { }
        public void Unhold() { }
        public void Forward(string target) { }
        public void BlindTransfer(string target) { }
        public void AttendedTransfer(ICall target) { }

        public override string ToString() { return CallID + " " + DialInfo; }
    }

    class PBXCallFactory : IPBXCallFactory
    {
        readonly PBXBase _pbx;
        int _rtpPort;

        public PBXCallFactory(PBXBase pbx) { _pbx = pbx; }

        public IPBXCall CreateServerCall(IExtensionBase extension, string dialedNumber)
        {
            return CreateServerCall(extension, new DialParameters(new DialInfo(dialedNumber, extension.ExtensionID)));
        }

        public IPBXCall CreateServerCall(IExtensionBase extension, DialParameters dialParams)
        {
            if (extension == null || dialParams == null || dialParams.DialInfo == null || string.IsNullOrEmpty(dialParams.DialInfo.Dialed)) return null;
            int span = Math.Max(1, (_pbx.MaxRtpPort - _pbx.MinRtpPort) / 2);
            int port = _pbx.MinRtpPort + 2 * (System.Threading.Interlocked.Increment(ref _rtpPort) % span);
            return new PBXServerCall(_pbx.Core, extension, dialParams.DialInfo, port);
        }
    }

    /// <summary>
    /// A call the PBX makes from one of its extensions (an IVR, the API) to the phone registered
    /// under the dialed number: INVITE with an audio offer, ringing, answer (ACK), end (BYE or CANCEL).
    /// </summary>
    public class PBXServerCall : ISessionCall, IOutgoingCall
    {
        readonly SIPServerCore _core;
        readonly int _rtpPort;
        SIPClientDialog _dialog;
        CallState _state = CallState.Setup;

        public string CallID { get; private set; }
        public IExtensionBase Owner { get; private set; }
        public DialInfo DialInfo { get; private set; }
        public string ExtensionID { get { return Owner.ExtensionID; } }
        public bool IsIncoming { get { return false; } }
        public bool IsAnswered { get; private set; }
        public string CallerIDAsCaller { get { return DialInfo.CallerID; } }
        public CallState CallState { get { return _state; } }
        public CallMediaInfo Media { get; private set; }
        public SDPMessage RemoteSDP { get; private set; }
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
#pragma warning disable 67 // no media is carried, so no DTMF or transfer arrives
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
#pragma warning restore 67

        public PBXServerCall(SIPServerCore core, IExtensionBase owner, DialInfo dialInfo, int rtpPort)
        {
            _core = core;
            Owner = owner;
            DialInfo = dialInfo;
            _rtpPort = rtpPort;
            Media = new CallMediaInfo();
            CallID = Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        void SetState(CallState state)
        {
            var prev = _state;
            if (prev == state || prev.IsCallEnded()) return;
            if (state.IsInCall()) IsAnswered = true;
            _state = state;
            if (CallStateChanged != null) CallStateChanged(this, new CallStateChangedArgs(prev, state));
        }

        /// <summary>Calls the last registered contact of the dialed number; NotFound without one.</summary>
        public void Start()
        {
            var binding = _core.GetBindings(DialInfo.Dialed).LastOrDefault();
            if (binding == null) { SetState(CallState.NotFound); return; }
            var from = new NameAddr(DialInfo.CallerDisplay, new AddrSpec(AddrSpecType.Sip, DialInfo.CallerID ?? Owner.ExtensionID, binding.Transport.LocalEndPoint == null ? "localhost" : binding.Transport.LocalEndPoint.Address.ToString()));
            _dialog = _core.Invite(binding.Contact, from, address => SDPMessage.CreateAudio(address.ToString(), _rtpPort), OnResponse, OnRequest);
            SetState(_dialog == null ? CallState.Error : CallState.InProgress);
        }

        void OnResponse(Response response)
        {
            var cseq = response.CSeq;
            if (cseq == null || cseq.Method.Type != MethodType.Invite) return;
            if (response.StatusCode == 180 || response.StatusCode == 183) SetState(CallState.Ringing);
            else if (response.StatusCode >= 200 && response.StatusCode < 300)
            {
                if (!string.IsNullOrEmpty(response.Body)) RemoteSDP = SDPMessage.Parse(response.Body);
                SetState(CallState.Answered);
                SetState(CallState.InCall);
            }
            else if (response.StatusCode == 486 || response.StatusCode == 600) SetState(CallState.Busy);
            else if (response.StatusCode == 487) SetState(CallState.Cancelled);
            else if (response.StatusCode == 404) SetState(CallState.NotFound);
            else if (response.StatusCode >= 300) SetState(CallState.Rejected);
        }

        void OnRequest(Request request)
        {
            if (request.RequestLine.Method.Type == MethodType.Bye) SetState(CallState.Completed);
        }

        public void HangUp()
        {
            if (_dialog != null) _dialog.HangUp();
            SetState(IsAnswered ? CallState.Completed : CallState.Cancelled);
        }

        public void Reject() { HangUp(); }
        public void Answer() { }
        public void Answer(CallType callType) { Answer(); }
        /// <summary>
        /// Hold, forwarding, transfers and the DTMF methods are accepted and ignored here, while
        /// the SDK's calls signal them to the called phone.
        /// </summary>
        public void Hold() { }
        public void Unhold() { }
        public void Forward(string target) { }
        public void BlindTransfer(string target) { }
        public void AttendedTransfer(ICall target) { }
        public void StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode) { }
        public void StopDTMFSignal(DtmfNamedEvents signal) { }

        public override string ToString() { return CallID + " " + DialInfo; }
    }

    /// <summary>
    /// The app's leg of a call a phone makes to an app of the PBX: ringing until the app answers
    /// (200 with an audio answer), ended by either side (BYE) or by the caller's CANCEL. Once
    /// answered its audio goes over RTP (RTPAudioChannel) to and from the call's audio sender and receiver.
    /// </summary>
    public class PBXIncomingCall : ISessionCall, ILocalAudioCall
    {
        readonly SIPServerDialog _dialog;
        readonly int _rtpPort, _maxRtpPort;
        RTPAudioChannel _rtp;
        CallState _state = CallState.Setup;

        public string CallID { get; private set; }
        public IExtensionBase Owner { get; private set; }
        /// <summary>The phone that called the app (Owner is the app); its session's caller.</summary>
        public IExtensionBase Caller { get; internal set; }
        public DialInfo DialInfo { get; private set; }
        public string ExtensionID { get { return Owner.ExtensionID; } }
        public bool IsIncoming { get { return true; } }
        public bool IsAnswered { get; private set; }
        public string CallerIDAsCaller { get { return DialInfo.CallerID; } }
        public CallState CallState { get { return _state; } }
        public CallMediaInfo Media { get; private set; }
        /// <summary>The caller's SDP offer.</summary>
        public SDPMessage RemoteSDP { get; private set; }
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<AudioData> AudioReceived;
#pragma warning disable 67 // telephone-events are not read, so no DTMF or transfer arrives
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
#pragma warning restore 67

        public PBXIncomingCall(SIPServerDialog dialog, IExtensionBase owner, DialInfo dialInfo, int rtpPort, int maxRtpPort)
        {
            _dialog = dialog;
            _rtpPort = rtpPort;
            _maxRtpPort = maxRtpPort;
            Owner = owner;
            DialInfo = dialInfo;
            CallID = dialog.CallID;
            Media = new CallMediaInfo();
            if (!string.IsNullOrEmpty(dialog.Invite.Body)) RemoteSDP = SDPMessage.Parse(dialog.Invite.Body);
            dialog.Cancelled += (s, e) => SetState(CallState.Cancelled);
            dialog.HungUp += (s, e) => SetState(CallState.Completed);
        }

        internal void SetRinging() { SetState(CallState.Ringing); }

        void SetState(CallState state)
        {
            var prev = _state;
            if (prev == state || prev.IsCallEnded()) return;
            if (state.IsInCall()) IsAnswered = true;
            _state = state;
            if (state.IsCallEnded() && _rtp != null) _rtp.Dispose();
            if (CallStateChanged != null) CallStateChanged(this, new CallStateChangedArgs(prev, state));
        }

        // Audio only: the stand-in's calls carry no video.
        public void Answer(CallType callType) { Answer(); }

        public void Answer()
        {
            if (_state.IsCallEnded() || IsAnswered) return;
            var local = _dialog.Invite.TransportInfo.LocalEndPoint;
            string address = local == null || local.Address.Equals(IPAddress.Any) ? _dialog.Invite.TransportInfo.RemoteEndPoint.Address.ToString() : local.Address.ToString();
            _rtp = new RTPAudioChannel(_rtpPort, _maxRtpPort, RemoteSDP, data => { if (AudioReceived != null) AudioReceived(this, data); });
            _dialog.Answer(_rtp.Answer(address));
            SetState(CallState.Answered);
            SetState(CallState.InCall);
        }

        public void Reject()
        {
            _dialog.Reject(486, "Busy Here");
            SetState(CallState.Rejected);
        }

        public void HangUp()
        {
            _dialog.HangUp();
            SetState(IsAnswered ? CallState.Completed : CallState.Cancelled);
        }

        /// <summary>
        /// Hold, forwarding, transfers and sending DTMF do nothing on this leg, while the SDK's
        /// calls carry them to the calling phone.
        /// </summary>
        public void Hold() { }
        public void Unhold() { }
        public void Forward(string target) { }
        public void BlindTransfer(string target) { }
        public void AttendedTransfer(ICall target) { }
        public void StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode) { }
        public void StopDTMFSignal(DtmfNamedEvents signal) { }

        public void SendAudio(AudioData data) { if (_rtp != null && _state.IsInCall()) _rtp.Send(data); }

        public override string ToString() { return CallID + " " + DialInfo; }
    }
}
