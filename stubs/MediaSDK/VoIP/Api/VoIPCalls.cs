// Stand-in for the absent VoIP SDK: extensions, calls, sessions and the call manager the phone
// system (025, 174) names. Calls between SIP phones are carried by SIPServerCore (Sip/).
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Media
{
    /// <summary>Event arguments carrying one item.</summary>
    public class VoIPEventArgs<T> : EventArgs
    {
        public T Item { get; private set; }
        public VoIPEventArgs(T item) { Item = item; }
    }
}

namespace Ozeki.VoIP
{
    /// <summary>An extension of the PBX: a phone, an app (IVR, voicemail ...) or an outside line.</summary>
    public interface IExtensionBase
    {
        string ExtensionID { get; }
        string Type { get; }
        void OnMessageReceived(Message message);
    }

    /// <summary>An extension that can be called.</summary>
    public interface IExtension : IExtensionBase
    {
        void OnCalled(IPBXCall call, IncomingCallParams callParams);
    }

    /// <summary>An instant message between extensions.</summary>
    public class Message
    {
        public IExtensionBase Source { get; private set; }
        public string Sender { get; private set; }
        public string Content { get; private set; }
        public string ID { get; protected set; }
        public string MessageType { get; protected set; }

        public Message(IExtensionBase source, string sender, string content)
        {
            ID = Guid.NewGuid().ToString();
            Source = source;
            Sender = sender;
            Content = content;
        }

        public override string ToString() { return Sender + ": " + Content; }
    }

    /// <summary>Who is called (Dialed) by whom (CallerID), with the SIP addresses when they are known.</summary>
    public class DialInfo
    {
        public string CallerID { get; set; }
        public string CallerDisplay { get; set; }
        public string Dialed { get; set; }
        public SIPAddress SIPCallerID { get; set; }
        public SIPAddress SIPDialed { get; set; }

        public DialInfo() { }

        public DialInfo(string dialed, SIPAddress caller)
            : this(dialed, caller == null ? null : caller.UserName, caller == null ? null : caller.DisplayName)
        {
            SIPCallerID = caller;
        }

        public DialInfo(string dialed, string callerID = null, string callerDisplay = null)
        {
            Dialed = dialed;
            CallerID = callerID;
            CallerDisplay = callerDisplay;
        }

        public string DialedString { get { return Dialed; } }

        public DialInfo Clone() { return (DialInfo)MemberwiseClone(); }

        public override bool Equals(object obj)
        {
            var o = obj as DialInfo;
            return o != null && o.Dialed == Dialed && o.CallerID == CallerID;
        }

        public override int GetHashCode() { return (Dialed ?? "").GetHashCode() ^ (CallerID ?? "").GetHashCode(); }

        public override string ToString() { return (CallerID ?? "") + "->" + (Dialed ?? ""); }
    }

    public class InternalDialInfo : DialInfo
    {
    }

    public class DialParameters
    {
        public DialInfo DialInfo { get; private set; }
        public DialParameters(DialInfo dialInfo) { DialInfo = dialInfo; }
        /// <summary>The media offered to the dialed party (an audio offer when not set).</summary>
        public List<Ozeki.Media.MediaType> MediaTypes { get; set; }
    }

    /// <summary>Makes calls of the PBX itself (an app calling an extension).</summary>
    public interface IPBXCallFactory
    {
        IPBXCall CreateServerCall(IExtensionBase extension, string dialedNumber);
        IPBXCall CreateServerCall(IExtensionBase extension, DialParameters dialParams);
    }

    /// <summary>A call that starts when the call manager routes it.</summary>
    public interface IOutgoingCall
    {
        void Start();
    }

    public class CallStateChangedArgs : EventArgs
    {
        public CallState PrevState { get; private set; }
        public CallState State { get; private set; }
        public int StatusCode { get; private set; }
        public string Reason { get; private set; }

        /// <summary>Why the call failed (CallError, Error states); NoError otherwise.</summary>
        public CallError Error { get; set; }

        public CallStateChangedArgs(CallState prevState, CallState state, int statusCode = 0, string reason = null)
        {
            PrevState = prevState;
            State = state;
            StatusCode = statusCode;
            Reason = reason;
        }
    }

    public class SessionIds
    {
        public SessionIds() { }

        /// <summary>A new session tree: the ID is master, parent and own.</summary>
        public SessionIds(string id) { MasterSessionId = ParentSessionId = SessionId = id; }

        public string MasterSessionId { get; set; }
        public string ParentSessionId { get; set; }
        public string SessionId { get; set; }
    }

    public class IncomingCallParams
    {
        public SessionIds SessionIds { get; set; }
        public DialInfo SourceInitialDialInfo { get; set; }
        public Destination PrevDestination { get; set; }
        public Dictionary<string, string> AdditionalParameters { get; private set; }

        public IncomingCallParams() { AdditionalParameters = new Dictionary<string, string>(); SessionIds = new SessionIds(); }
    }

    public interface IBaseCall
    {
        string CallID { get; }
        IExtensionBase Owner { get; }
        DialInfo DialInfo { get; }
    }

    public interface ICall : IBaseCall
    {
        CallState CallState { get; }
        event EventHandler<CallStateChangedArgs> CallStateChanged;
        void HangUp();
        void Answer();
        void Answer(CallType callType);
        void AttendedTransfer(ICall target);
    }

    /// <summary>The kinds of media a call offers.</summary>
    public class CallMediaInfo
    {
        public CallMediaInfo() { SupportedMediaTypes = new List<Ozeki.Media.MediaType> { Ozeki.Media.MediaType.PCMU }; }
        public IEnumerable<Ozeki.Media.MediaType> SupportedMediaTypes { get; set; }
    }

    /// <summary>DTMF events of RFC 4733 (0-9, *, #, A-D).</summary>
    public enum DtmfNamedEvents
    {
        Dtmf0, Dtmf1, Dtmf2, Dtmf3, Dtmf4, Dtmf5, Dtmf6, Dtmf7, Dtmf8, Dtmf9, DtmfStar, DtmfHashMark, DtmfA, DtmfB, DtmfC, DtmfD
    }

    public enum DtmfSignalingMode { OutOfBand, InBand, SIPInfo }

    public class DtmfSignal
    {
        public DtmfNamedEvents Signal { get; set; }
        public int Duration { get; set; }
    }

    public class DtmfInfo
    {
        public DtmfSignal Signal { get; set; }
        public DtmfSignalingMode SignallingMode { get; set; }
    }

    public static class DtmfNamedEventConverter
    {
        const string Keys = "0123456789*#ABCD";

        public static string DtmfNamedEventsToString(DtmfNamedEvents signal)
        {
            int i = (int)signal;
            return i >= 0 && i < Keys.Length ? Keys[i].ToString() : "";
        }

        public static DtmfNamedEvents FromString(string key)
        {
            int i = Keys.IndexOf(key.Trim().ToUpperInvariant(), StringComparison.Ordinal);
            if (key.Trim().Length != 1 || i < 0) throw new ArgumentException("Not a DTMF key: " + key);
            return (DtmfNamedEvents)i;
        }
    }

    /// <summary>A call leg of the PBX between one extension and the PBX.</summary>
    public interface IPBXCall : ICall
    {
        bool IsIncoming { get; }
        bool IsAnswered { get; }
        string CallerIDAsCaller { get; }
        void Reject();
        void Hold();
        void Unhold();
        void Forward(string target);
        void BlindTransfer(string target);
        CallMediaInfo Media { get; }
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
        void StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode);
        void StopDTMFSignal(DtmfNamedEvents signal);
    }

    public interface ISessionCall : IPBXCall, IOzPhoneCall
    {
        string ExtensionID { get; }
    }

    public interface ISIPCallOwnerSetter
    {
        void SetOwner(ISIPExtension owner);
    }

    /// <summary>One side of a session.</summary>
    public class CallInfo
    {
        public string CallID { get { return Call == null ? null : Call.CallID; } }
        public IExtensionBase Owner { get; set; }
        public IPBXCall Call { get; set; }
        public DialInfo DialInfo { get; set; }
    }

    public class SessionStateChangeEventArgs : VoIPEventArgs<ISession>
    {
        public SessionState SessionState { get; private set; }
        public bool IsCallAnsweredEvent { get; private set; }

        public SessionStateChangeEventArgs(ISession session, SessionState state, bool answered)
            : base(session)
        {
            SessionState = state;
            IsCallAnsweredEvent = answered;
        }
    }

    /// <summary>A call between two parties through the PBX.</summary>
    public interface ISession
    {
        string SessionID { get; }
        string MasterSessionID { get; }
        string ParentSessionID { get; }
        string TransferredSessionID { get; }
        string TransferredSessionID2 { get; }
        SessionState SessionState { get; }
        DateTime StartTime { get; }
        TimeSpan RingDuration { get; }
        TimeSpan TalkDuration { get; }
        CallInfo CallerInfo { get; }
        CallInfo CalleeInfo { get; }
        event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;
        void CloseWithHangUp();
        void Close();
        bool ConnectAudioSender(CallParty party, IAudioSender sender);
        void DisconnectAudioSender(CallParty party, IAudioSender sender);
        void ConnectAudioReceiver(CallParty party, IAudioReceiver receiver);
        void DisconnectAudioReceiver(CallParty party, IAudioReceiver receiver);
        void SendDTMF(int signal, CallParty party);
        void Hold();
        void Unhold();
        void Forward(string target);
        void BlindTransfer(CallParty party, string target);
        void AttendedTransfer(string sessionID);
    }

    /// <summary>The sessions of the call manager, found by ID, call or extension.</summary>
    public class SessionContainer
    {
        readonly List<ISession> _sessions = new List<ISession>();

        public void Add(ISession session) { lock (_sessions) _sessions.Add(session); }

        public void Remove(ISession session) { lock (_sessions) _sessions.Remove(session); }

        public List<ISession> Sessions { get { lock (_sessions) return _sessions.ToList(); } }

        public ISession GetSession(string sessionID)
        {
            return Sessions.FirstOrDefault(s => s.SessionID == sessionID);
        }

        public ISession GetSession(IBaseCall call)
        {
            return Sessions.FirstOrDefault(s => (s.CallerInfo != null && s.CallerInfo.Call == call) || (s.CalleeInfo != null && s.CalleeInfo.Call == call));
        }

        /// <summary>The call of the other party of the call's session.</summary>
        public IPBXCall GetOtherCall(IBaseCall call)
        {
            var s = GetSession(call);
            if (s == null) return null;
            if (s.CallerInfo != null && s.CallerInfo.Call == call) return s.CalleeInfo == null ? null : s.CalleeInfo.Call;
            return s.CallerInfo == null ? null : s.CallerInfo.Call;
        }

        public IEnumerable<ISession> GetSessionsByExtension(string extensionID)
        {
            return Sessions.Where(s => (s.CallerInfo != null && s.CallerInfo.Owner != null && s.CallerInfo.Owner.ExtensionID == extensionID)
                || (s.CalleeInfo != null && s.CalleeInfo.Owner != null && s.CalleeInfo.Owner.ExtensionID == extensionID));
        }
    }

    /// <summary>What the dial plan gives for a dialed number: an extension, a redirection or a rejection.</summary>
    public interface IDialplanResult
    {
        RoutingResultType Type { get; }
    }

    public interface IDialplanProvider
    {
        string Name { get; }
        IDialplanResult GetDestination(RouteInfo routeInfo);
        SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode);
    }

    public interface ICallManager
    {
        SessionContainer SessionContainer { get; }
        IEnumerable<ISession> ActiveSessions { get; }
        event EventHandler<VoIPEventArgs<ISession>> SessionClosed;
        event EventHandler<VoIPEventArgs<ISession>> SessionCreated;
        void RouteCall(IPBXCall call);
        void RouteSessionCall(IPBXCall call, string masterSessionID, string parentSessionID, string uniqueId);
    }

    /// <summary>
    /// Keeps the PBX's sessions. A session starts when the PBX routes a call request and closes
    /// when its call ends.
    /// </summary>
    public class CallManager : ICallManager
    {
        protected internal DependencyContainer Container { get; internal set; }
        public SessionContainer SessionContainer { get; private set; }
        public event EventHandler<VoIPEventArgs<ISession>> SessionClosed;
        public event EventHandler<VoIPEventArgs<ISession>> SessionCreated;

        public CallManager(DependencyContainer container)
        {
            Container = container;
            SessionContainer = new SessionContainer();
        }

        public virtual IDialplanProvider DialplanProvider { get; set; }
        public virtual int DefaultRingTime { get; set; }
        public virtual SessionMode SessionMode { get; set; }

        public IEnumerable<ISession> ActiveSessions { get { return SessionContainer.Sessions; } }

        public virtual void RouteCall(IPBXCall call)
        {
            var sessionCall = call as ISessionCall;
            if (sessionCall != null) RouteCall(sessionCall, FindDestination(sessionCall));
            var outgoing = call as IOutgoingCall;
            if (outgoing != null) outgoing.Start();
        }

        public virtual void RouteSessionCall(IPBXCall call, string masterSessionID, string parentSessionID, string uniqueId)
        {
            // The three session arguments are ignored here, so the call is routed just as
            // RouteCall routes it and gets a new session of its own. The names of the arguments
            // point to the SDK placing the call under the given master and parent session instead.
            RouteCall(call);
        }

        /// <summary>The dial plan's destination of the dialed number (null without a dial plan).</summary>
        Destination FindDestination(ISessionCall call)
        {
            var plan = DialplanProvider;
            if (plan == null || call.DialInfo == null) return null;
            return plan.GetDestination(new RouteInfo(call.Owner, call.DialInfo, RoutingState.Calling)) as Destination;
        }

        /// <summary>Opens a session for the call; it closes when the call ends.</summary>
        public virtual void RouteCall(ISessionCall caller, Destination destination)
        {
            var session = new CallSession(caller, destination);
            if (destination != null && session.CalleeInfo.Owner == null)
            {
                IExtensionContainer extensions = null;
                try { extensions = Container.Resolve<IExtensionContainer>(); } catch (InvalidOperationException) { }
                session.CalleeInfo.Owner = extensions == null ? null : extensions.GetExtension(destination.ExtensionID);
            }
            SessionContainer.Add(session);
            if (SessionCreated != null) SessionCreated(this, new VoIPEventArgs<ISession>(session));
            caller.CallStateChanged += (s, e) =>
            {
                if (!e.State.IsCallEnded()) return;
                SessionContainer.Remove(session);
                if (SessionClosed != null) SessionClosed(this, new VoIPEventArgs<ISession>(session));
            };
        }
    }

    /// <summary>A session of a caller and the extension it dialed.</summary>
    public class CallSession : ISession
    {
        // Counted on from the seconds since 2020 at start, so a session ID is not given again after
        // a restart (the call history keeps its entries by it).
        static int _counter = (int)((DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds);
        DateTime? _answered;
        DateTime? _ended;

        public string SessionID { get; private set; }
        /// <summary>
        /// MasterSessionID and ParentSessionID both give the session's own ID, so in this stub
        /// every session is the root of its own tree, however it came about.
        /// </summary>
        public string MasterSessionID { get { return SessionID; } }
        public string ParentSessionID { get { return SessionID; } }
        public string TransferredSessionID { get; set; }
        public string TransferredSessionID2 { get; set; }
        public SessionState SessionState { get; private set; }
        public DateTime StartTime { get; private set; }
        public CallInfo CallerInfo { get; private set; }
        public CallInfo CalleeInfo { get; private set; }
        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;
        readonly List<string> _log = new List<string>();

        public CallSession(ISessionCall caller, Destination destination)
        {
            SessionID = System.Threading.Interlocked.Increment(ref _counter).ToString("x6");
            StartTime = DateTime.Now;
            SessionState = SessionState.DialingCall;
            // A call to an app of the PBX is the app's leg (owned by the app): the phone calls the app.
            var appCall = caller as PBXIncomingCall;
            CallerInfo = new CallInfo { Owner = appCall != null ? appCall.Caller : caller.Owner, Call = caller, DialInfo = caller.DialInfo };
            CalleeInfo = new CallInfo { Owner = appCall != null ? appCall.Owner : null, DialInfo = caller.DialInfo };
            caller.CallStateChanged += (s, e) => OnCallState(e.State);
        }

        void OnCallState(CallState state)
        {
            SessionState next = SessionState;
            bool answered = false;
            if (state == CallState.Ringing) next = SessionState.ReceivingCall;
            else if (state.IsInCall()) { answered = _answered == null; if (answered) _answered = DateTime.Now; next = state == CallState.LocalHeld || state == CallState.RemoteHeld ? SessionState.Hold : SessionState.InCall; }
            else if (state == CallState.Busy) next = SessionState.Busy;
            else if (state == CallState.Cancelled) next = SessionState.Cancelled;
            else if (state.IsCallEnded()) { _ended = DateTime.Now; next = state == CallState.Completed ? SessionState.ClosingCall : SessionState.CallFailed; }
            if (next == SessionState && !answered) return;
            SessionState = next;
            if (SessionStateChanged != null) SessionStateChanged(this, new SessionStateChangeEventArgs(this, next, answered));
        }

        public TimeSpan RingDuration { get { return (_answered ?? _ended ?? DateTime.Now) - StartTime; } }
        public TimeSpan TalkDuration { get { return _answered == null ? TimeSpan.Zero : (_ended ?? DateTime.Now) - _answered.Value; } }

        public void CloseWithHangUp()
        {
            if (CallerInfo.Call != null && !CallerInfo.Call.CallState.IsCallEnded()) CallerInfo.Call.HangUp();
            if (CalleeInfo.Call != null && !CalleeInfo.Call.CallState.IsCallEnded()) CalleeInfo.Call.HangUp();
        }

        public void Close() { CloseWithHangUp(); }

        public void Log(string message) { lock (_log) _log.Add(message); }

        // The PBX proxies the phones' media and transfers; these have no effect on a proxied call
        // (so no sender is connected).
        public bool ConnectAudioSender(CallParty party, IAudioSender sender) { return false; }
        public void DisconnectAudioSender(CallParty party, IAudioSender sender) { }
        public void ConnectAudioReceiver(CallParty party, IAudioReceiver receiver) { }
        public void DisconnectAudioReceiver(CallParty party, IAudioReceiver receiver) { }
        public void SendDTMF(int signal, CallParty party) { }
        public void Hold() { }
        public void Unhold() { }
        public void Forward(string target) { }
        public void BlindTransfer(CallParty party, string target) { }
        public void AttendedTransfer(string sessionID) { }

        public override string ToString() { return SessionID + " " + CallerInfo.DialInfo; }
    }

    /// <summary>SIP status codes the routing answers with.</summary>
    public enum ResponseCodes
    {
        Trying = 100, Ringing = 180, OK = 200, MovedTemporarily = 302, BadRequest = 400, Unauthorized = 401, Forbidden = 403,
        NotFound = 404, RequestTimeout = 408, TemporarilyUnavailable = 480, LoopDetected = 482, TooManyHops = 483,
        BusyHere = 486, RequestTerminated = 487, ServerInternalError = 500, NotImplemented = 501, ServiceUnavailable = 503, Decline = 603
    }

    /// <summary>Decides whether a call may be made (set only with an activated licence).</summary>
    public interface ICallFilter
    {
    }

    public interface IExtensionStatusChecker
    {
        ExtensionStatusResult CheckStatus(RouteInfo routeParams);
    }

    public class SessionAttendedTransferEventArgs : EventArgs
    {
        public ISessionCall Transferor { get; set; }
        public ISessionCall Transferee { get; set; }
        public ISessionCall Target { get; set; }
    }

    public class SessionBlindTransferEventArgs : EventArgs
    {
        public ISessionCall Transferor { get; set; }
        public ISessionCall Transferee { get; set; }
        public string Target { get; set; }
    }

    public interface ITransferFilter
    {
        bool IsAttendedTransferAllowed(ISession transferringSession, SessionAttendedTransferEventArgs transferInfo);
        bool IsBlindTransferAllowed(ISession transferringSession, SessionBlindTransferEventArgs transferInfo);
    }

    public interface ICallLogger
    {
        void LogWrite(LogEventArgs args);
    }

    /// <summary>The program's hooks into the call manager's routing.</summary>
    public interface ICallManagerExtensions
    {
        ICallFilter CallFilter { get; set; }
        IExtensionStatusChecker ExtensionStatusChecker { get; set; }
        ITransferFilter TransferFilter { get; set; }
        ICallLogger CallLogger { get; set; }
    }

    /// <summary>What the call router asks about extensions and sessions.</summary>
    public interface IRoutingContainer
    {
        IExtensionBase GetExtension(string extensionID);
        ExtensionStatusResult CheckExtensionStatus(RouteInfo routeInfo);
        int GetSessionCount(string masterSessionID, string parentSessionID);
    }
}
