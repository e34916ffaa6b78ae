// Stand-in for the absent VoIP SDK: a softphone (a SIP user agent of its own on one UDP port of a
// range; requests are sent again until answered) whose phone line registers a SIP account at its server (REGISTER, answered once more with
// digest credentials after a 401/407) and whose calls dial a number through that server (INVITE with
// a G.711 audio offer on its RTP port, ACK, BYE once answered, CANCEL while ringing; answered, its audio goes over RTP to the answer's SDP).
// An INVITE the server puts through to one of its lines rings as its IncomingCall: answered with a
// G.711 answer, its audio goes over RTP (RTPAudioChannel); ended by BYE, or CANCEL before. A number that a registered line of this process holds is called inside
// the process instead: that line's softphone raises IncomingCall, and once answered the audio a
// call's PhoneCallAudioSender takes goes to the other end's PhoneCallAudioReceiver (ILocalAudioCall).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface IPhoneLine
    {
        SIPAccount SIPAccount { get; }
        RegState RegState { get; }
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
    }

    public interface IPhoneCall : ICall
    {
        bool IsAnswered { get; }
        string CallerIDAsCaller { get; }
        void Start();
    }

    public interface ISoftPhone
    {
        IEnumerable<CodecInfo> Codecs { get; }
        void EnableCodec(int payloadType);
        void DisableCodec(int payloadType);
        IPhoneLine CreatePhoneLine(SIPAccount account);
        void RegisterPhoneLine(IPhoneLine line);
        void UnregisterPhoneLine(IPhoneLine line);
        IPhoneCall CreateCallObject(IPhoneLine line, string dial);
        event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
    }

    public static class SoftPhoneFactory
    {
        /// <summary>A softphone listening on the first free UDP port of the range.</summary>
        public static ISoftPhone CreateSoftPhone(int minPortRange, int maxPortRange, NatConfiguration natConfiguration = null)
        {
            // The natConfiguration argument is ignored in this stub, so NAT traversal settings
            // never reach the softphone, unlike the Ozeki SDK, whose factory applies them to the
            // softphone it creates.
            return new SoftPhone(minPortRange, maxPortRange);
        }
    }

    class SoftPhone : ISoftPhone
    {
        /// <summary>The registered lines of this process by user name.</summary>
        internal static readonly ConcurrentDictionary<string, PhoneLine> Registered = new ConcurrentDictionary<string, PhoneLine>();

        readonly UdpClient _socket;
        /// <summary>
        /// Only PCMU and PCMA are offered here, unlike the Ozeki SDK, whose softphone offers more
        /// codecs.
        /// </summary>
        readonly List<CodecInfo> _codecs = new List<CodecInfo> { new CodecInfo(0, "PCMU", 8000, CodecMediaType.Audio), new CodecInfo(8, "PCMA", 8000, CodecMediaType.Audio) };
        readonly Dictionary<string, Action<Response>> _transactions = new Dictionary<string, Action<Response>>();
        readonly Dictionary<string, SoftPhoneCall> _calls = new Dictionary<string, SoftPhoneCall>();
        readonly object _sync = new object();

        internal int Port { get; private set; }
        internal int MaxPort { get; private set; }

        public SoftPhone(int minPort, int maxPort)
        {
            MaxPort = maxPort;
            for (int port = minPort; port <= maxPort && _socket == null; port++)
            {
                try { _socket = new UdpClient(new IPEndPoint(IPAddress.Any, port)); Port = port; }
                catch (SocketException) { }
            }
            if (_socket == null) throw new SocketException((int)SocketError.AddressAlreadyInUse);
            new Thread(Receive) { IsBackground = true, Name = "SoftPhone " + Port }.Start();
        }

        public IEnumerable<CodecInfo> Codecs { get { return _codecs.ToList(); } }
        public void EnableCodec(int payloadType) { foreach (var c in _codecs.Where(c => c.PayloadType == payloadType)) c.Enabled = true; }
        public void DisableCodec(int payloadType) { foreach (var c in _codecs.Where(c => c.PayloadType == payloadType)) c.Enabled = false; }
        internal IEnumerable<int> EnabledPayloadTypes { get { return _codecs.Where(c => c.Enabled).Select(c => c.PayloadType); } }

        public IPhoneLine CreatePhoneLine(SIPAccount account) { return new PhoneLine(this, account); }
        public void RegisterPhoneLine(IPhoneLine line) { ((PhoneLine)line).Register(3600); }
        public void UnregisterPhoneLine(IPhoneLine line) { ((PhoneLine)line).Register(0); }
        public IPhoneCall CreateCallObject(IPhoneLine line, string dial)
        {
            // A number held by a registered line of this process is called inside the process,
            // with no SIP messages, which the Ozeki SDK does not do; it always sends an INVITE
            // through the line's server.
            if (dial != null && Registered.ContainsKey(dial)) return new LocalPhoneCall((PhoneLine)line, dial);
            return new SoftPhoneCall(this, (PhoneLine)line, dial);
        }

        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
        internal void Ring(LocalPhoneCall call) { if (IncomingCall != null) IncomingCall(this, new VoIPEventArgs<IPhoneCall>(call)); }

        /// <summary>The local address packets to the server go out from (the Via and Contact host).</summary>
        internal IPAddress LocalAddressFor(IPEndPoint remote)
        {
            if (IPAddress.IsLoopback(remote.Address)) return remote.Address;
            using (var probe = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(remote);
                return ((IPEndPoint)probe.LocalEndPoint).Address;
            }
        }

        /// <summary>
        /// Over UDP a request is sent again until an answer comes (every 0.5 s, doubling to 4 s), and
        /// after 32 s without one it ends as 408 (RFC 3261 17.1): a REGISTER sent before its server
        /// listens (the PBX starting after the lines) still registers.
        /// </summary>
        internal void SendRequest(Request request, IPEndPoint remote, Action<Response> onResponse)
        {
            bool answered = false;
            lock (_sync) _transactions[request.GetFirstVia().Branch] = response => { answered = true; onResponse(response); };
            Send(request, remote);
            new Thread(() =>
            {
                for (int wait = 500, spent = 0; spent < 32000; spent += wait, wait = Math.Min(wait * 2, 4000))
                {
                    Thread.Sleep(wait);
                    if (answered) return;
                    Send(request, remote);
                }
                if (!answered) onResponse(Response.CreateFor(request, 408, "Request Timeout"));
            }) { IsBackground = true }.Start();
        }

        internal void Send(SIPMessage message, IPEndPoint remote)
        {
            byte[] data = Encoding.UTF8.GetBytes(message.ToString());
            try { _socket.Send(data, data.Length, remote); }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        internal void AddCall(SoftPhoneCall call) { lock (_sync) _calls[call.CallID] = call; }
        internal void RemoveCall(SoftPhoneCall call) { lock (_sync) _calls.Remove(call.CallID); }

        void Receive()
        {
            var parser = new SIP3261Parser();
            while (true)
            {
                IPEndPoint remote = null;
                byte[] data;
                try { data = _socket.Receive(ref remote); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                try
                {
                    var message = parser.Parse(Encoding.UTF8.GetString(data));
                    message.TransportInfo = new TransportInfo(remote, Ozeki.Network.TransportType.Udp);
                    var response = message as Response;
                    if (response != null)
                    {
                        Action<Response> handler;
                        var via = response.GetFirstVia();
                        lock (_sync) _transactions.TryGetValue(via == null ? "" : via.Branch ?? "", out handler);
                        if (handler != null) handler(response);
                        continue;
                    }
                    var request = (Request)message;
                    SoftPhoneCall call;
                    lock (_sync) _calls.TryGetValue(request.CallID ?? "", out call);
                    if (request.RequestLine.Method.Type == MethodType.Ack) continue;
                    if (request.RequestLine.Method.Type == MethodType.Invite && call == null && request.To.Tag == null)
                    {
                        PhoneLine line;
                        if (!Registered.TryGetValue(request.RequestLine.Uri.User ?? "", out line) || line.Phone != this) { Send(Response.CreateFor(request, 404, "Not Found", "nf"), remote); continue; }
                        call = new SoftPhoneCall(this, line, request, remote);
                        AddCall(call);
                        call.Ring();
                        if (IncomingCall != null) IncomingCall(this, new VoIPEventArgs<IPhoneCall>(call));
                        continue;
                    }
                    if (call != null && request.RequestLine.Method.Type == MethodType.Invite) continue; // a repeated INVITE
                    if (call != null && request.RequestLine.Method.Type == MethodType.Cancel) call.RemoteCancel();
                    if (call != null && request.RequestLine.Method.Type == MethodType.Bye) call.RemoteHangUp();
                    Send(Response.CreateFor(request, call == null && request.RequestLine.Method.Type != MethodType.Options ? 481 : 200, call == null && request.RequestLine.Method.Type != MethodType.Options ? "Call/Transaction Does Not Exist" : "OK"), remote);
                }
                catch (FormatException) { }
            }
        }

        /// <summary>The Authorization (or Proxy-Authorization) header answering a 401/407 challenge.</summary>
        internal static void Authorize(Request request, Response challenge, SIPAccount account)
        {
            string header = challenge.StatusCode == 407 ? "Proxy-Authenticate" : "WWW-Authenticate";
            var value = challenge.GetHeaderValue(header);
            var fields = RequestAuthenticationInfo.ParseParams(value.Trim().Substring(6));
            string realm, nonce, opaque, algorithm, qop;
            fields.TryGetValue("realm", out realm);
            fields.TryGetValue("nonce", out nonce);
            fields.TryGetValue("opaque", out opaque);
            fields.TryGetValue("algorithm", out algorithm);
            fields.TryGetValue("qop", out qop);
            var scheme = string.Equals(algorithm, "SHA-256", StringComparison.OrdinalIgnoreCase) ? AuthenticationScheme.SHA256 : AuthenticationScheme.MD5;
            string authName = string.IsNullOrEmpty(account.RegisterName) ? account.UserName : account.RegisterName;
            var info = new RequestAuthenticationInfo { AuthName = authName, Realm = realm, Nonce = nonce, Uri = request.RequestLine.Uri.ToString(), Method = request.RequestLine.Method.Name };
            if (!string.IsNullOrEmpty(qop)) { info.Qop = "auth"; info.NonceCount = "00000001"; info.CNonce = DigestAuthentication.CreateNonce(); }
            string response = DigestAuthentication.ComputeResponse(DigestAuthentication.HA1(authName, realm, account.RegisterPassword, scheme), info, scheme);
            var sb = new StringBuilder("Digest username=\"" + authName + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + info.Uri + "\", response=\"" + response + "\"");
            if (algorithm != null) sb.Append(", algorithm=" + algorithm);
            if (opaque != null) sb.Append(", opaque=\"" + opaque + "\"");
            if (info.Qop != null) sb.Append(", qop=auth, nc=" + info.NonceCount + ", cnonce=\"" + info.CNonce + "\"");
            request.SetHeader(challenge.StatusCode == 407 ? "Proxy-Authorization" : "Authorization", sb.ToString());
        }
    }

    class PhoneLine : IPhoneLine
    {
        readonly SoftPhone _phone;
        readonly string _callID = Guid.NewGuid().ToString("N");
        readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        int _cseq;
        RegState _state = RegState.NotRegistered;

        public SIPAccount SIPAccount { get; private set; }
        public RegState RegState { get { return _state; } }
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        public PhoneLine(SoftPhone phone, SIPAccount account) { _phone = phone; SIPAccount = account; }

        internal SoftPhone Phone { get { return _phone; } }

        internal IPEndPoint Server { get { return SIPAccount.GetRemoteEndPoint(Ozeki.Network.TransportType.Udp); } }
        internal string Domain { get { return SIPAccount.DomainServerHost; } }

        internal Request NewRequest(MethodType method, AddrSpec uri, NameAddr from, string to, string callID, int cseq, IPAddress local)
        {
            var r = new Request(method, uri);
            r.AddHeader("Via", "SIP/2.0/UDP " + local + ":" + _phone.Port + ";rport;branch=z9hG4bK" + Guid.NewGuid().ToString("N").Substring(0, 16));
            r.AddHeader("Max-Forwards", "70");
            r.AddHeader("From", from.ToString());
            r.AddHeader("To", to);
            r.AddHeader("Call-ID", callID);
            r.AddHeader("CSeq", cseq + " " + new Method(method));
            r.AddHeader("Contact", "<sip:" + SIPAccount.UserName + "@" + local + ":" + _phone.Port + ">");
            return r;
        }

        /// <summary>REGISTER for expires seconds (0 removes the binding); a challenge is answered once.</summary>
        internal void Register(int expires)
        {
            var server = Server;
            if (server == null) { SetState(RegState.Error, 0, "Unknown server"); return; }
            var local = _phone.LocalAddressFor(server);
            var aor = new AddrSpec(AddrSpecType.Sip, SIPAccount.UserName, Domain);
            Func<Request> create = () =>
            {
                var r = NewRequest(MethodType.Register, new AddrSpec(AddrSpecType.Sip, null, Domain), new NameAddr(SIPAccount.DisplayName, aor) { Tag = _tag }, new NameAddr(null, aor).ToString(), _callID, Interlocked.Increment(ref _cseq), local);
                r.AddHeader("Expires", expires.ToString());
                return r;
            };
            SetState(expires == 0 ? RegState.UnregRequested : RegState.RegistrationRequested, 0, null);
            bool challenged = false;
            Action<Response> onResponse = null;
            onResponse = response =>
            {
                if (response.StatusCode < 200) return;
                if ((response.StatusCode == 401 || response.StatusCode == 407) && !challenged)
                {
                    challenged = true;
                    var again = create();
                    SoftPhone.Authorize(again, response, SIPAccount);
                    _phone.SendRequest(again, server, onResponse);
                    return;
                }
                if (response.StatusCode < 300) SetState(expires == 0 ? RegState.NotRegistered : RegState.RegistrationSucceeded, response.StatusCode, response.ReasonPhrase);
                else SetState(RegState.Error, response.StatusCode, response.ReasonPhrase);
            };
            _phone.SendRequest(create(), server, onResponse);
        }

        void SetState(RegState state, int code, string reason)
        {
            var prev = _state;
            _state = state;
            if (state == RegState.RegistrationSucceeded) SoftPhone.Registered[SIPAccount.UserName] = this;
            else SoftPhone.Registered.TryRemove(new KeyValuePair<string, PhoneLine>(SIPAccount.UserName, this));
            if (RegistrationStateChanged != null) RegistrationStateChanged(this, new RegistrationStateChangedArgs(prev, state, code, reason));
        }
    }

    class SoftPhoneCall : IPhoneCall, ILocalAudioCall
    {
        readonly SoftPhone _phone;
        readonly PhoneLine _line;
        readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        readonly bool _incoming;
        RTPAudioChannel _rtp;
        Request _invite;
        string _to;
        AddrSpec _remoteContact;
        IPEndPoint _server;
        int _cseq = 1;
        CallState _state = CallState.Setup;

        public string CallID { get; private set; }
        public IExtensionBase Owner { get { return null; } }
        public DialInfo DialInfo { get; private set; }
        public CallState CallState { get { return _state; } }
        public bool IsAnswered { get; private set; }
        public string CallerIDAsCaller { get { return _incoming ? DialInfo.CallerID : _line.SIPAccount.UserName; } }
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<AudioData> AudioReceived;

        public SoftPhoneCall(SoftPhone phone, PhoneLine line, string dial)
        {
            _phone = phone; _line = line;
            CallID = Guid.NewGuid().ToString("N");
            DialInfo = new DialInfo(dial);
        }

        /// <summary>The call of an INVITE the server (at server) put through to the line.</summary>
        internal SoftPhoneCall(SoftPhone phone, PhoneLine line, Request invite, IPEndPoint server)
        {
            _phone = phone; _line = line; _invite = invite; _server = server; _incoming = true;
            CallID = invite.CallID;
            DialInfo = new DialInfo(line.SIPAccount.UserName, invite.From.Address.User, invite.From.DisplayName);
            _to = invite.GetHeaderValue("From");
            var contact = invite.GetHeader<Contact>();
            _remoteContact = contact != null && contact.ContactParam.Count > 0 ? contact.ContactParam[0].Address : invite.From.Address;
        }

        /// <summary>The answer of the line to the INVITE put through to it.</summary>
        Response Reply(int code, string reason)
        {
            var r = Response.CreateFor(_invite, code, reason, _tag);
            r.AddHeader("Contact", "<sip:" + _line.SIPAccount.UserName + "@" + _phone.LocalAddressFor(_server) + ":" + _phone.Port + ">");
            return r;
        }

        internal void Ring()
        {
            _phone.Send(Reply(180, "Ringing"), _server);
            SetState(CallState.Ringing);
        }

        internal void RemoteCancel()
        {
            if (!_incoming || _state != CallState.Ringing) return;
            _phone.Send(Reply(487, "Request Terminated"), _server);
            SetState(CallState.Cancelled);
        }

        /// <summary>The call's RTP audio on the first free port above the phone's, its audio raised as AudioReceived.</summary>
        RTPAudioChannel OpenRtp(SDPMessage remote) { return new RTPAudioChannel(_phone.Port + 2, _phone.MaxPort, remote, data => { if (AudioReceived != null) AudioReceived(this, data); }); }

        public void SendAudio(AudioData data) { if (_rtp != null && _state.IsInCall()) _rtp.Send(data); }

        NameAddr From { get { return new NameAddr(_line.SIPAccount.DisplayName, new AddrSpec(AddrSpecType.Sip, _line.SIPAccount.UserName, _line.Domain)) { Tag = _tag }; } }

        /// <summary>INVITE sip:dial@domain through the line's server; a challenge is answered once.</summary>
        public void Start()
        {
            _server = _line.Server;
            if (_server == null) { SetState(CallState.Error); return; }
            var local = _phone.LocalAddressFor(_server);
            var target = new AddrSpec(AddrSpecType.Sip, DialInfo.Dialed, _line.Domain);
            _rtp = OpenRtp(null);
            var sdp = SDPMessage.CreateAudio(local.ToString(), _rtp.Port);
            sdp.Media[0].PayloadTypes.RemoveAll(pt => pt != 101 && !_phone.EnabledPayloadTypes.Contains(pt));
            Func<int, Request> create = cseq =>
            {
                var r = _line.NewRequest(MethodType.Invite, target, From, new NameAddr(null, target).ToString(), CallID, cseq, local);
                r.AddHeader("Content-Type", "application/sdp");
                r.SDP = sdp;
                return r;
            };
            _phone.AddCall(this);
            bool challenged = false;
            Action<Response> onResponse = null;
            onResponse = response =>
            {
                if (response.StatusCode == 180 || response.StatusCode == 183) { SetState(CallState.Ringing); return; }
                if (response.StatusCode < 200) return;
                _to = response.GetHeaderValue("To");
                if (response.StatusCode >= 300) Ack(response, response.CSeq.Number, true);
                if ((response.StatusCode == 401 || response.StatusCode == 407) && !challenged)
                {
                    challenged = true;
                    _invite = create(++_cseq);
                    SoftPhone.Authorize(_invite, response, _line.SIPAccount);
                    _phone.SendRequest(_invite, _server, onResponse);
                    return;
                }
                if (response.StatusCode < 300)
                {
                    var contact = response.GetHeader<Contact>();
                    _remoteContact = contact != null && contact.ContactParam.Count > 0 ? contact.ContactParam[0].Address : target;
                    _rtp.SetRemote(string.IsNullOrEmpty(response.Body) ? null : SDPMessage.Parse(response.Body));
                    Ack(response, response.CSeq.Number, false);
                    SetState(CallState.Answered);
                    SetState(CallState.InCall);
                    return;
                }
                if (response.StatusCode == 486 || response.StatusCode == 600) SetState(CallState.Busy);
                else if (response.StatusCode == 487) SetState(CallState.Cancelled);
                else if (response.StatusCode == 404) SetState(CallState.NotFound);
                else SetState(CallState.Rejected);
            };
            _invite = create(_cseq);
            SetState(CallState.InProgress);
            _phone.SendRequest(_invite, _server, onResponse);
        }

        /// <summary>A 2xx is acknowledged in a new transaction to the callee's contact, a failure in the INVITE's.</summary>
        void Ack(Response response, int cseq, bool failure)
        {
            var local = _phone.LocalAddressFor(_server);
            var ack = _line.NewRequest(MethodType.Ack, failure ? _invite.RequestLine.Uri : _remoteContact, From, _to, CallID, cseq, local);
            if (failure) ack.SetHeader("Via", _invite.GetHeaderValue("Via"));
            CopyAuthorization(ack);
            _phone.Send(ack, _server);
        }

        void CopyAuthorization(Request request)
        {
            foreach (var name in new[] { "Authorization", "Proxy-Authorization" })
            {
                var value = _invite.GetHeaderValue(name);
                if (value != null) request.SetHeader(name, value);
            }
        }

        /// <summary>BYE once answered, CANCEL while it is being set up or rings (an incoming call is declined).</summary>
        public void HangUp()
        {
            if (_state.IsCallEnded() || _invite == null) return;
            var local = _phone.LocalAddressFor(_server);
            if (!_state.IsInCall() && _incoming)
            {
                _phone.Send(Reply(603, "Decline"), _server);
                SetState(CallState.Rejected);
            }
            else if (_state.IsInCall())
            {
                var bye = _line.NewRequest(MethodType.Bye, _remoteContact, From, _to, CallID, ++_cseq, local);
                CopyAuthorization(bye);
                _phone.SendRequest(bye, _server, r => { });
                SetState(CallState.Completed);
            }
            else
            {
                var cancel = _line.NewRequest(MethodType.Cancel, _invite.RequestLine.Uri, From, _invite.GetHeaderValue("To"), CallID, _invite.CSeq.Number, local);
                cancel.SetHeader("Via", _invite.GetHeaderValue("Via"));
                _phone.SendRequest(cancel, _server, r => { });
            }
        }

        internal void RemoteHangUp() { SetState(CallState.Completed); }

        void SetState(CallState state)
        {
            var prev = _state;
            if (prev == state || prev.IsCallEnded()) return;
            _state = state;
            if (state == CallState.Answered) IsAnswered = true;
            if (state.IsCallEnded()) _phone.RemoveCall(this);
            if (state.IsCallEnded() && _rtp != null) _rtp.Dispose();
            if (CallStateChanged != null) CallStateChanged(this, new CallStateChangedArgs(prev, state));
        }

        /// <summary>An incoming call that rings is answered: 200 with a G.711 answer on its RTP port.</summary>
        public void Answer()
        {
            if (!_incoming || _state != CallState.Ringing) return;
            var local = _phone.LocalAddressFor(_server);
            _rtp = OpenRtp(string.IsNullOrEmpty(_invite.Body) ? null : SDPMessage.Parse(_invite.Body));
            var ok = Reply(200, "OK");
            ok.AddHeader("Content-Type", "application/sdp");
            ok.SDP = _rtp.Answer(local.ToString());
            _phone.Send(ok, _server);
            SetState(CallState.Answered);
            SetState(CallState.InCall);
        }

        /// <summary>
        /// The call type is ignored in this stub and the call is always answered with audio only,
        /// unlike the Ozeki SDK, which answers with the requested media.
        /// </summary>
        public void Answer(CallType callType) { Answer(); }
        /// <summary>
        /// Empty in this stub, so nothing is transferred, unlike the Ozeki SDK, which performs the
        /// attended transfer.
        /// </summary>
        public void AttendedTransfer(ICall target) { }
    }

    /// <summary>One end of a call between two lines of this process.</summary>
    class LocalPhoneCall : IPhoneCall, ILocalAudioCall
    {
        readonly PhoneLine _line;
        readonly string _number;
        LocalPhoneCall _peer;

        public LocalPhoneCall(PhoneLine line, string number)
        {
            _line = line;
            _number = number;
            CallID = Guid.NewGuid().ToString("N");
            CallState = CallState.Setup;
        }

        public string CallID { get; }
        public IExtensionBase Owner => null;
        public DialInfo DialInfo => null;
        public CallState CallState { get; private set; }
        public bool IsAnswered { get; private set; }
        /// <summary>The calling line's number (the number an incoming end was made with).</summary>
        public string CallerIDAsCaller { get { return _incoming ? _number : _line.SIPAccount.UserName; } }
        bool _incoming;
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<AudioData> AudioReceived;

        void SetState(CallState state)
        {
            var prev = CallState;
            if (prev == state) return;
            CallState = state;
            if (state == CallState.Answered) IsAnswered = true;
            CallStateChanged?.Invoke(this, new CallStateChangedArgs(prev, state));
        }

        /// <summary>Rings the line registered under the number (NotFound once it is gone).</summary>
        public void Start()
        {
            if (!SoftPhone.Registered.TryGetValue(_number, out var target))
            {
                SetState(CallState.NotFound);
                return;
            }
            SetState(CallState.Ringing);
            var incoming = new LocalPhoneCall(target, _line.SIPAccount.UserName);
            incoming._incoming = true;
            incoming._peer = this;
            _peer = incoming;
            incoming.SetState(CallState.Ringing);
            target.Phone.Ring(incoming);
        }

        public void Answer()
        {
            if (_peer == null || CallState != CallState.Ringing) return;
            SetState(CallState.Answered);
            _peer.SetState(CallState.Answered);
        }

        public void Answer(CallType callType)
        {
            Answer();
        }

        public void HangUp()
        {
            if (CallState.IsCallEnded()) return;
            SetState(CallState.Completed);
            _peer?.HangUp();
        }

        /// <summary>
        /// Empty in this stub, so nothing is transferred, unlike the Ozeki SDK, which performs the
        /// attended transfer.
        /// </summary>
        public void AttendedTransfer(ICall target)
        {
        }

        public void SendAudio(AudioData data)
        {
            if (CallState != CallState.Answered || _peer == null) return;
            _peer.AudioReceived?.Invoke(_peer, data);
        }
    }
}

namespace Ozeki.Media
{
    /// <summary>A call whose audio the stand-in carries (the softphone's calls inside this process, the PBX's app calls over RTP).</summary>
    public interface ILocalAudioCall
    {
        void SendAudio(AudioData data);
        event EventHandler<AudioData> AudioReceived;
    }
}
