// Stand-in for the absent VoIP SDK: the SIP server core over UDP. A registrar with digest
// authentication (RFC 3261 10, 22) and a stateless proxy (RFC 3261 16.11) that routes
// INVITE/ACK/BYE/CANCEL between registered contacts; responses go back along the Via headers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>One binding of an address-of-record to a contact.</summary>
    public class SIPRegistration
    {
        public string User { get; set; }
        public string AuthName { get; set; }
        /// <summary>The To address of the REGISTER.</summary>
        public AddrSpec AddressOfRecord { get; set; }
        public AddrSpec Contact { get; set; }
        public TransportInfo Transport { get; set; }
        public DateTime ExpiresAt { get; set; }
        public int Expires { get; set; }
        /// <summary>The User-Agent of the REGISTER (empty when the phone sends none).</summary>
        public string UserAgent { get; set; }
    }

    public class SIPServerCore : IDisposable
    {
        readonly List<UdpClient> _sockets = new List<UdpClient>();
        readonly Dictionary<string, List<SIPRegistration>> _bindings = new Dictionary<string, List<SIPRegistration>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, DateTime> _nonces = new Dictionary<string, DateTime>();
        readonly SIP3261Parser _parser = new SIP3261Parser();
        readonly object _sync = new object();
        readonly Dictionary<string, SIPDialog> _dialogs = new Dictionary<string, SIPDialog>();
        Timer _expiryTimer;
        volatile bool _running;

        public string Realm { get; set; }
        public AuthenticationScheme Scheme { get; set; }

        /// <summary>Whether a request from this user (REGISTER, INVITE) must carry credentials.</summary>
        public Func<string, Request, bool> AuthenticationRequired { get; set; }
        /// <summary>Checks the digest credentials of a request.</summary>
        public Func<RequestAuthenticationInfo, Request, AuthenticationResult> Authenticate { get; set; }
        /// <summary>A binding was added or refreshed; false answers 500.</summary>
        public Func<SIPRegistration, bool> Registered { get; set; }
        public Action<SIPRegistration> Unregistered { get; set; }
        public Action<SIPRegistration> RegistrationTimedOut { get; set; }
        /// <summary>A new INVITE is about to be routed; false answers 403.</summary>
        public Func<Request, bool> CallRequested { get; set; }
        /// <summary>
        /// An INVITE for a number with no registered phone: true when the server answers it
        /// itself through the dialog (an app of the PBX); else 404.
        /// </summary>
        public Func<Request, SIPServerDialog, bool> IncomingCall { get; set; }
        /// <summary>A request passed on (BYE, CANCEL ... of a call).</summary>
        public Action<Request> RequestForwarded { get; set; }
        /// <summary>A response passed back to the caller (status code, Call-ID).</summary>
        public Action<Response> ResponseForwarded { get; set; }
        /// <summary>Sees each message received (true) or sent (false).</summary>
        public Action<SIPMessage, bool> MessageTrace { get; set; }

        public SIPServerCore()
        {
            Realm = "ozeki";
            Scheme = AuthenticationScheme.MD5;
        }

        public IList<IPEndPoint> LocalEndPoints
        {
            get { lock (_sync) return _sockets.Select(s => (IPEndPoint)s.Client.LocalEndPoint).ToList(); }
        }

        public void Listen(IPEndPoint endPoint)
        {
            var socket = new UdpClient(endPoint);
            lock (_sync) _sockets.Add(socket);
            _running = true;
            if (_expiryTimer == null) _expiryTimer = new Timer(_ => ExpireBindings(), null, 1000, 1000);
            var t = new Thread(() => ReceiveLoop(socket)) { IsBackground = true, Name = "SIP UDP " + endPoint };
            t.Start();
        }

        public void Stop()
        {
            _running = false;
            lock (_sync)
            {
                foreach (var s in _sockets) s.Dispose();
                _sockets.Clear();
            }
            if (_expiryTimer != null) { _expiryTimer.Dispose(); _expiryTimer = null; }
        }

        public void Dispose() { Stop(); }

        void ReceiveLoop(UdpClient socket)
        {
            while (_running)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = socket.Receive(ref remote); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (!_running) return; continue; }
                try { Handle(Encoding.UTF8.GetString(data), remote, socket); }
                catch (Exception) { /* a bad datagram is dropped */ }
            }
        }

        public List<SIPRegistration> GetBindings(string user)
        {
            lock (_sync)
            {
                List<SIPRegistration> list;
                return _bindings.TryGetValue(user, out list) ? list.ToList() : new List<SIPRegistration>();
            }
        }

        public List<SIPRegistration> AllBindings
        {
            get { lock (_sync) return _bindings.Values.SelectMany(x => x).ToList(); }
        }

        void Handle(string text, IPEndPoint remote, UdpClient socket)
        {
            if (text.Trim().Length == 0) return; // keep-alive
            var msg = _parser.Parse(text);
            var local = (IPEndPoint)socket.Client.LocalEndPoint;
            msg.TransportInfo = new TransportInfo(remote, TransportType.Udp, local);
            if (MessageTrace != null) MessageTrace(msg, true);
            var response = msg as Response;
            if (response != null) { ForwardResponse(response, socket); return; }
            var request = (Request)msg;
            MarkReceived(request, remote);
            switch (request.RequestLine.Method.Type)
            {
                case MethodType.Register: HandleRegister(request, socket); break;
                case MethodType.Invite:
                case MethodType.Ack:
                case MethodType.Bye:
                case MethodType.Cancel:
                case MethodType.Message:
                case MethodType.Info:
                case MethodType.Options:
                case MethodType.Update:
                    HandleRouted(request, socket); break;
                default:
                    Send(Response.CreateFor(request, 501, "Not Implemented", NewTag()), remote, socket); break;
            }
        }

        /// <summary>RFC 3581: the top Via gets received= (and rport=) of where the request really came from.</summary>
        static void MarkReceived(Request request, IPEndPoint remote)
        {
            var vias = request.GetVias();
            if (vias.Count == 0) return;
            var top = vias[0];
            top.SetParam(ViaParamsType.Received, "received", remote.Address.ToString());
            if (top.FirstViaParam.GetParam(ViaParamsType.RPort) != null) top.SetParam(ViaParamsType.RPort, "rport", remote.Port.ToString());
            ReplaceVias(request, vias);
        }

        static void ReplaceVias(SIPMessage msg, List<Via> vias)
        {
            int index = msg.Headers.FindIndex(h => h.Key == "Via");
            msg.RemoveHeader("Via");
            if (index < 0 || index > msg.Headers.Count) index = 0;
            msg.Headers.InsertRange(index, vias.Select(v => new KeyValuePair<string, string>("Via", v.ToString())));
        }

        readonly HashSet<string> _localTags = new HashSet<string>();

        /// <summary>A To tag of a response made here; the ACK of such a final response ends here.</summary>
        string NewTag()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            lock (_localTags)
            {
                if (_localTags.Count > 10000) _localTags.Clear();
                _localTags.Add(tag);
            }
            return tag;
        }

        bool IsLocalTag(string tag)
        {
            lock (_localTags) return tag != null && _localTags.Remove(tag);
        }

        string NewNonce()
        {
            string nonce = DigestAuthentication.CreateNonce();
            lock (_sync) _nonces[nonce] = DateTime.UtcNow.AddMinutes(5);
            return nonce;
        }

        bool NonceValid(string nonce)
        {
            lock (_sync)
            {
                DateTime until;
                return nonce != null && _nonces.TryGetValue(nonce, out until) && until > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Null when the request may go on; else the response to answer: 401/407 with a new challenge
        /// when credentials are missing or the nonce is unknown, 403 when the check fails.
        /// </summary>
        Response CheckCredentials(Request request, string user, bool proxy)
        {
            if (AuthenticationRequired != null && !AuthenticationRequired(user, request)) return null;
            var info = RequestAuthenticationInfo.FromRequest(request);
            if (info == null || !NonceValid(info.Nonce))
            {
                var challenge = Response.CreateFor(request, proxy ? 407 : 401, proxy ? "Proxy Authentication Required" : "Unauthorized", NewTag());
                challenge.AddHeader(proxy ? "Proxy-Authenticate" : "WWW-Authenticate", DigestAuthentication.CreateChallenge(Realm, NewNonce(), Scheme));
                return challenge;
            }
            var result = Authenticate == null ? new AuthenticationResult(false, "No authentication") : Authenticate(info, request);
            if (result == null || !result.Success)
                return Response.CreateFor(request, 403, "Forbidden", NewTag());
            return null;
        }

        void HandleRegister(Request request, UdpClient socket)
        {
            var remote = request.TransportInfo.RemoteEndPoint;
            string user = request.To.Address.User;
            var deny = CheckCredentials(request, user, false);
            if (deny != null) { Send(deny, remote, socket); return; }

            var info = RequestAuthenticationInfo.FromRequest(request);
            var contact = request.GetHeader<Contact>();
            int defaultExpires = request.Expires >= 0 ? request.Expires : 3600;
            var ok = Response.CreateFor(request, 200, "OK", NewTag());
            if (contact != null)
            {
                foreach (var cp in contact.ContactParam)
                {
                    int expires = cp.Expires ?? defaultExpires;
                    var reg = new SIPRegistration
                    {
                        User = user, AuthName = info == null ? user : info.AuthName, Contact = cp.Address, AddressOfRecord = request.To.Address,
                        Transport = request.TransportInfo, Expires = expires, ExpiresAt = DateTime.UtcNow.AddSeconds(expires),
                        UserAgent = request.GetHeaderValue("User-Agent") ?? string.Empty
                    };
                    if (expires == 0) { RemoveBinding(reg, false); continue; }
                    AddBinding(reg);
                    if (Registered != null && !Registered(reg))
                    {
                        RemoveBinding(reg, false);
                        Send(Response.CreateFor(request, 500, "Server Internal Error", NewTag()), remote, socket);
                        return;
                    }
                }
                if (contact.IsStar)
                    foreach (var reg in GetBindings(user)) RemoveBinding(reg, false);
            }
            foreach (var reg in GetBindings(user))
                ok.AddHeader("Contact", "<" + reg.Contact + ">;expires=" + Math.Max(0, (int)(reg.ExpiresAt - DateTime.UtcNow).TotalSeconds));
            Send(ok, remote, socket);
        }

        internal void AddBinding(SIPRegistration reg)
        {
            lock (_sync)
            {
                List<SIPRegistration> list;
                if (!_bindings.TryGetValue(reg.User, out list)) _bindings[reg.User] = list = new List<SIPRegistration>();
                list.RemoveAll(r => r.Contact.ToString() == reg.Contact.ToString());
                list.Add(reg);
            }
        }

        void RemoveBinding(SIPRegistration reg, bool timedOut)
        {
            SIPRegistration removed = null;
            lock (_sync)
            {
                List<SIPRegistration> list;
                if (!_bindings.TryGetValue(reg.User, out list)) return;
                removed = list.FirstOrDefault(r => r.Contact.ToString() == reg.Contact.ToString());
                if (removed == null) return;
                list.Remove(removed);
                if (list.Count == 0) _bindings.Remove(reg.User);
            }
            if (timedOut) { if (RegistrationTimedOut != null) RegistrationTimedOut(removed); }
            else if (Unregistered != null) Unregistered(removed);
        }

        void ExpireBindings()
        {
            foreach (var reg in AllBindings.Where(r => r.ExpiresAt < DateTime.UtcNow)) RemoveBinding(reg, true);
            lock (_sync)
                foreach (var n in _nonces.Where(n => n.Value < DateTime.UtcNow).Select(n => n.Key).ToList()) _nonces.Remove(n);
        }

        bool IsLocal(AddrSpec uri)
        {
            var port = uri.Port == 0 ? 5060 : uri.Port;
            return LocalEndPoints.Any(ep => ep.Port == port);
        }

        /// <summary>
        /// Requests for a registered user go to its contact; requests whose URI is not the proxy go to
        /// that URI (in-dialog ACK/BYE sent through it); OPTIONS to the proxy itself is answered here.
        /// </summary>
        void HandleRouted(Request request, UdpClient socket)
        {
            var remote = request.TransportInfo.RemoteEndPoint;
            var type = request.RequestLine.Method.Type;
            SIPDialog own;
            lock (_sync) _dialogs.TryGetValue(request.CallID ?? "", out own);
            if (own != null) { own.OnRequest(request); return; }
            // The ACK of a final response answered here (a challenge, 403, 404 ...) is not passed on.
            if (type == MethodType.Ack && IsLocalTag(request.To.Tag)) return;
            RemoveOwnRoute(request);
            var uri = request.RequestLine.Uri;
            string target = uri.User;
            List<SIPRegistration> bindings = string.IsNullOrEmpty(target) ? new List<SIPRegistration>() : GetBindings(target);
            bool forUs = IsLocal(uri);

            if (type == MethodType.Options && (bindings.Count == 0 && forUs))
            {
                var ok = Response.CreateFor(request, 200, "OK", NewTag());
                ok.AddHeader("Allow", "INVITE, ACK, BYE, CANCEL, OPTIONS, REGISTER, MESSAGE, INFO");
                Send(ok, remote, socket);
                return;
            }
            if (type == MethodType.Invite && request.To.Tag == null)
            {
                var deny = CheckCredentials(request, request.From.Address.User, true);
                if (deny != null) { Send(deny, remote, socket); return; }
                if (CallRequested != null && !CallRequested(request)) { Send(Response.CreateFor(request, 403, "Forbidden", NewTag()), remote, socket); return; }
            }

            if (type == MethodType.Invite && request.To.Tag == null && bindings.Count == 0 && forUs && IncomingCall != null)
            {
                var local = new SIPServerDialog(this, request, socket);
                lock (_sync) _dialogs[request.CallID] = local;
                if (IncomingCall(request, local)) return;
                EndDialog(local);
            }

            AddrSpec next;
            if (bindings.Count > 0) next = bindings[bindings.Count - 1].Contact;
            else if (!forUs) next = uri;
            else
            {
                if (type != MethodType.Ack) Send(Response.CreateFor(request, 404, "Not Found", NewTag()), remote, socket);
                return;
            }

            int maxForwards;
            if (!int.TryParse(request.GetHeaderValue("Max-Forwards"), out maxForwards)) maxForwards = 70;
            if (maxForwards <= 0) { if (type != MethodType.Ack) Send(Response.CreateFor(request, 483, "Too Many Hops", NewTag()), remote, socket); return; }
            request.SetHeader("Max-Forwards", (maxForwards - 1).ToString());
            request.RequestLine.Uri = next;

            var vias = request.GetVias();
            var dest = Resolve(next);
            var sentBy = LocalAddressFor(dest, (IPEndPoint)socket.Client.LocalEndPoint);
            // The branch is derived from the incoming one, so a CANCEL or ACK gets the branch of its INVITE.
            string incomingBranch = vias.Count > 0 ? vias[0].Branch ?? "" : "";
            string key = incomingBranch + (type == MethodType.Ack || type == MethodType.Cancel ? MethodType.Invite.ToString() : type.ToString());
            var via = new Via { Transport = "UDP", SentBy = Tuple.Create(sentBy.Address.ToString(), sentBy.Port) };
            via.FirstViaParam.Params.Add(new ViaParam { Type = ViaParamsType.Branch, Name = "branch", Value = "z9hG4bK" + DigestAuthentication.Hash(key).Substring(0, 16) });
            vias.Insert(0, via);
            ReplaceVias(request, vias);
            // Record-Route keeps the PBX in the path of the call's later requests (BYE).
            if (type == MethodType.Invite && request.To.Tag == null)
            {
                string host = sentBy.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + sentBy.Address + "]" : sentBy.Address.ToString();
                request.Headers.Insert(0, new KeyValuePair<string, string>("Record-Route", "<sip:" + host + ":" + sentBy.Port + ";lr>"));
            }
            if (RequestForwarded != null) RequestForwarded(request);
            Send(request, dest, socket);
        }

        /// <summary>Loose routing (RFC 3261 16.4): a top Route naming this proxy is removed.</summary>
        void RemoveOwnRoute(Request request)
        {
            int index = request.Headers.FindIndex(h => h.Key.Equals("Route", StringComparison.OrdinalIgnoreCase));
            if (index < 0) return;
            var routes = SIPMessage.SplitList(request.Headers[index].Value).ToList();
            if (routes.Count == 0 || !IsLocal(NameAddr.Parse(routes[0]).Address)) return;
            routes.RemoveAt(0);
            if (routes.Count == 0) request.Headers.RemoveAt(index);
            else request.Headers[index] = new KeyValuePair<string, string>("Route", string.Join(", ", routes));
        }

        static IPEndPoint LocalAddressFor(IPEndPoint dest, IPEndPoint local)
        {
            if (!local.Address.Equals(IPAddress.Any) && !local.Address.Equals(IPAddress.IPv6Any)) return local;
            try
            {
                using (var probe = new Socket(dest.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    probe.Connect(dest);
                    return new IPEndPoint(((IPEndPoint)probe.LocalEndPoint).Address, local.Port);
                }
            }
            catch (SocketException) { return new IPEndPoint(IPAddress.Loopback, local.Port); }
        }

        static IPEndPoint Resolve(AddrSpec uri)
        {
            var hp = uri.GetAddressPort(AddrSpecEx.GetTransportType(uri));
            IPAddress ip;
            if (!IPAddress.TryParse(hp.Item1, out ip)) ip = Dns.GetHostAddresses(hp.Item1).First();
            return new IPEndPoint(ip, hp.Item2);
        }

        /// <summary>The top Via (ours) is removed and the response goes to the next one's received/rport or sent-by.</summary>
        void ForwardResponse(Response response, UdpClient socket)
        {
            SIPDialog dialog;
            lock (_sync) _dialogs.TryGetValue(response.CallID ?? "", out dialog);
            if (dialog != null && response.GetVias().Count == 1) { dialog.OnResponse(response); return; }
            var vias = response.GetVias();
            if (vias.Count < 2) return;
            vias.RemoveAt(0);
            ReplaceVias(response, vias);
            var next = vias[0];
            var received = next.FirstViaParam.GetParam(ViaParamsType.Received);
            var rport = next.FirstViaParam.GetParam(ViaParamsType.RPort);
            string host = received != null && received.Value != null ? received.Value : next.SentBy.Item1;
            int port;
            if (rport == null || !int.TryParse(rport.Value, out port)) port = next.SentBy.Item2 == 0 ? 5060 : next.SentBy.Item2;
            IPAddress ip;
            if (!IPAddress.TryParse(host, out ip)) ip = Dns.GetHostAddresses(host).First();
            if (ResponseForwarded != null) ResponseForwarded(response);
            Send(response, new IPEndPoint(ip, port), socket);
        }

        /// <summary>
        /// Sends an INVITE of the server itself (a call the PBX makes) to target, with the offer made
        /// for the local address it goes out from; the dialog passes
        /// the answers and the callee's requests (BYE) to its handlers.
        /// </summary>
        public SIPClientDialog Invite(AddrSpec target, NameAddr from, Func<IPAddress, SDPMessage> offer, Action<Response> onResponse, Action<Request> onRequest)
        {
            var dest = Resolve(target);
            IPEndPoint local;
            lock (_sync) local = _sockets.Count == 0 ? null : (IPEndPoint)_sockets[0].Client.LocalEndPoint;
            if (local == null) return null;
            var sentBy = LocalAddressFor(dest, local);
            var dialog = new SIPClientDialog(this, dest, sentBy, target, from, onResponse, onRequest);
            lock (_sync) _dialogs[dialog.CallID] = dialog;
            dialog.SendInvite(offer == null ? null : offer(sentBy.Address));
            return dialog;
        }

        internal void EndDialog(SIPDialog dialog)
        {
            lock (_sync) _dialogs.Remove(dialog.CallID);
        }

        public void Send(SIPMessage message, IPEndPoint remote, UdpClient socket = null)
        {
            if (socket == null) lock (_sync) socket = _sockets.FirstOrDefault();
            if (socket == null) return;
            if (MessageTrace != null) MessageTrace(message, false);
            byte[] data = Encoding.UTF8.GetBytes(message.ToString());
            try { socket.Send(data, data.Length, remote); }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }
    }

    /// <summary>A call the server itself takes part in.</summary>
    public abstract class SIPDialog
    {
        public string CallID { get; protected set; }
        internal abstract void OnResponse(Response response);
        internal abstract void OnRequest(Request request);
    }

    /// <summary>
    /// A call the server answers itself (RFC 3261 13.3): ringing, 200 with an SDP answer, the
    /// caller's ACK, BYE either way, CANCEL before the answer.
    /// </summary>
    public class SIPServerDialog : SIPDialog
    {
        readonly SIPServerCore _core;
        readonly Request _invite;
        readonly System.Net.Sockets.UdpClient _socket;
        readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        readonly IPEndPoint _remote;
        int _cseq = 1;

        public Request Invite { get { return _invite; } }
        public bool Answered { get; private set; }
        public bool Ended { get; private set; }
        public event EventHandler Cancelled;
        public event EventHandler HungUp;

        internal SIPServerDialog(SIPServerCore core, Request invite, System.Net.Sockets.UdpClient socket)
        {
            _core = core; _invite = invite; _socket = socket;
            _remote = invite.TransportInfo.RemoteEndPoint;
            CallID = invite.CallID;
        }

        IPEndPoint Local { get { return (IPEndPoint)_socket.Client.LocalEndPoint; } }

        Response Reply(int code, string reason)
        {
            var r = Response.CreateFor(_invite, code, reason, _tag);
            var local = Local;
            var ip = local.Address.Equals(IPAddress.Any) ? (_remote.Address.Equals(IPAddress.Loopback) ? IPAddress.Loopback : local.Address) : local.Address;
            r.AddHeader("Contact", "<sip:" + (_invite.RequestLine.Uri.User ?? "pbx") + "@" + ip + ":" + local.Port + ">");
            return r;
        }

        public void Ringing()
        {
            if (!Ended && !Answered) _core.Send(Reply(180, "Ringing"), _remote, _socket);
        }

        public void Answer(SDPMessage answer)
        {
            if (Ended || Answered) return;
            Answered = true;
            var ok = Reply(200, "OK");
            if (answer != null) { ok.AddHeader("Content-Type", "application/sdp"); ok.SDP = answer; }
            _core.Send(ok, _remote, _socket);
        }

        public void Reject(int code, string reason)
        {
            if (Ended || Answered) return;
            _core.Send(Reply(code, reason), _remote, _socket);
            End();
        }

        /// <summary>BYE to the caller's contact once answered; 487 before.</summary>
        public void HangUp()
        {
            if (Ended) return;
            if (!Answered) { Reject(487, "Request Terminated"); return; }
            var contact = _invite.GetHeader<Contact>();
            var uri = contact != null && contact.ContactParam.Count > 0 ? contact.ContactParam[0].Address : _invite.From.Address;
            var bye = new Request(MethodType.Bye, uri);
            var local = Local;
            bye.AddHeader("Via", "SIP/2.0/UDP " + local.Address + ":" + local.Port + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N").Substring(0, 16));
            bye.AddHeader("Max-Forwards", "70");
            var from = _invite.To; from.Tag = _tag;
            bye.AddHeader("From", from.ToString());
            bye.AddHeader("To", _invite.GetHeaderValue("From"));
            bye.AddHeader("Call-ID", CallID);
            bye.AddHeader("CSeq", (++_cseq) + " BYE");
            _core.Send(bye, _remote, _socket);
            End();
        }

        internal override void OnResponse(Response response) { }

        internal override void OnRequest(Request request)
        {
            switch (request.RequestLine.Method.Type)
            {
                case MethodType.Ack:
                    return;
                case MethodType.Cancel:
                    _core.Send(Response.CreateFor(request, 200, "OK", _tag), _remote, _socket);
                    if (Answered || Ended) return;
                    _core.Send(Reply(487, "Request Terminated"), _remote, _socket);
                    End();
                    if (Cancelled != null) Cancelled(this, EventArgs.Empty);
                    return;
                case MethodType.Bye:
                    End();
                    if (HungUp != null) HungUp(this, EventArgs.Empty);
                    _core.Send(Response.CreateFor(request, 200, "OK", _tag), _remote, _socket);
                    return;
                default:
                    _core.Send(Response.CreateFor(request, 200, "OK", _tag), _remote, _socket);
                    return;
            }
        }

        void End()
        {
            Ended = true;
            _core.EndDialog(this);
        }
    }

    /// <summary>A call the server makes as the caller (RFC 3261 13, 15): INVITE, ACK, CANCEL, BYE.</summary>
    public class SIPClientDialog : SIPDialog
    {
        readonly SIPServerCore _core;
        readonly IPEndPoint _dest;
        readonly IPEndPoint _sentBy;
        readonly AddrSpec _target;
        readonly NameAddr _from;
        readonly Action<Response> _onResponse;
        readonly Action<Request> _onRequest;
        Request _invite;
        NameAddr _to;
        AddrSpec _remoteContact;
        int _cseq = 1;

        public bool Confirmed { get; private set; }
        public bool Ended { get; private set; }

        internal SIPClientDialog(SIPServerCore core, IPEndPoint dest, IPEndPoint sentBy, AddrSpec target, NameAddr from, Action<Response> onResponse, Action<Request> onRequest)
        {
            _core = core; _dest = dest; _sentBy = sentBy; _target = target; _onResponse = onResponse; _onRequest = onRequest;
            _from = new NameAddr(from.DisplayName, from.Address) { Tag = Guid.NewGuid().ToString("N").Substring(0, 10) };
            CallID = Guid.NewGuid().ToString("N") + "@" + sentBy.Address;
        }

        string Host { get { return _sentBy.Address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + _sentBy.Address + "]" : _sentBy.Address.ToString(); } }

        Request NewRequest(MethodType method, AddrSpec uri, int cseq, string branch = null)
        {
            var r = new Request(method, uri);
            r.AddHeader("Via", "SIP/2.0/UDP " + Host + ":" + _sentBy.Port + ";branch=" + (branch ?? "z9hG4bK" + Guid.NewGuid().ToString("N").Substring(0, 16)));
            r.AddHeader("Max-Forwards", "70");
            r.AddHeader("From", _from.ToString());
            r.AddHeader("To", (_to ?? new NameAddr(null, _target)).ToString());
            r.AddHeader("Call-ID", CallID);
            r.AddHeader("CSeq", cseq + " " + new Method(method));
            return r;
        }

        internal void SendInvite(SDPMessage offer)
        {
            _invite = NewRequest(MethodType.Invite, _target, _cseq);
            _invite.AddHeader("Contact", "<sip:" + (_from.Address.User ?? "pbx") + "@" + Host + ":" + _sentBy.Port + ">");
            if (offer != null) { _invite.AddHeader("Content-Type", "application/sdp"); _invite.SDP = offer; }
            _core.Send(_invite, _dest);
        }

        internal override void OnResponse(Response response)
        {
            var cseq = response.CSeq;
            if (cseq != null && cseq.Method.Type == MethodType.Invite && response.StatusCode >= 200)
            {
                if (_to == null) _to = response.To;
                if (response.StatusCode < 300)
                {
                    var contact = response.GetHeader<Contact>();
                    _remoteContact = contact != null && contact.ContactParam.Count > 0 ? contact.ContactParam[0].Address : _target;
                    Confirmed = true;
                    _core.Send(NewRequest(MethodType.Ack, _remoteContact, cseq.Number), _dest);
                }
                else
                {
                    // A failure is acknowledged in the INVITE's transaction (same branch).
                    var ack = NewRequest(MethodType.Ack, _target, cseq.Number, _invite.GetFirstVia().Branch);
                    ack.SetHeader("To", response.GetHeaderValue("To"));
                    _core.Send(ack, _dest);
                    End();
                }
            }
            _onResponse(response);
        }

        internal override void OnRequest(Request request)
        {
            var type = request.RequestLine.Method.Type;
            if (type == MethodType.Ack) return;
            if (type == MethodType.Bye) End();
            _onRequest(request);
            _core.Send(Response.CreateFor(request, 200, "OK"), request.TransportInfo.RemoteEndPoint);
        }

        /// <summary>BYE once answered, CANCEL while it is ringing.</summary>
        public void HangUp()
        {
            if (Ended) return;
            if (Confirmed)
            {
                _core.Send(NewRequest(MethodType.Bye, _remoteContact, ++_cseq), _dest);
                End();
            }
            else if (_invite != null)
            {
                var cancel = NewRequest(MethodType.Cancel, _target, 1, _invite.GetFirstVia().Branch);
                _core.Send(cancel, _dest);
            }
        }

        void End()
        {
            Ended = true;
            _core.EndDialog(this);
        }
    }
}
