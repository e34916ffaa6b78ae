/*
 * Drives the SIP server core from outside with plain UDP sockets on loopback: requests are written
 * as text and whatever comes back is parsed with SIP3261Parser. Each network test starts a
 * SIPServerCore on port 0 and reads the bound port from LocalEndPoints. One or two phones are
 * played by UdpClients whose five-second receive timeout turns a missing answer into an exception.
 * The server is steered through its delegates: AuthenticationRequired picks which requests are
 * challenged, Authenticate checks credentials, IncomingCall lets a test answer calls itself, and
 * Invite starts an outgoing call. Dialog messages must keep Call-ID, tags and CSeq consistent, so
 * local helpers build their headers.
 */
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.VoIP;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The SIP server core of the phone system: messages read from text, the RFC 2617 digest
/// check, and REGISTER over UDP answered 401, then 200 with the right password, 403 with a wrong one.
/// </summary>
public class SipTests
{
    // A line's account read back from its stored settings registers at the port it was given.
    [Fact]
    public void AStoredAccountKeepsItsServerPort()
    {
        // The last two constructor arguments are the server host and its port. The serializer
        // round trip must keep the port, which GetSIPHostPort appends to the host.
        var account = new SIPAccount(true, "1001", "1001", "1001", "p1001", "pbx.example", 5080);
        var back = (SIPAccount)Ozeki.OzSerialize.Deserialize_Env_FromBytes(Ozeki.OzSerialize.Serialize_Env_ToBytes(account), false, null, out _);
        Assert.Equal("pbx.example:5080", back.GetSIPHostPort(Ozeki.Network.TransportType.Udp));
    }

    [Fact]
    public void AnInviteIsReadWithItsViaContactAndSdp()
    {
        // Uses the compact header names of RFC 3261 (v, f, t, i, m, c, l) and bracketed IPv6
        // addresses, so both the short-form mapping and bracket handling are checked.
        string text = "INVITE sip:1002@[2001:db8::10]:5070 SIP/2.0\r\n" +
            "v: SIP/2.0/UDP [2001:db8::9:1];received=[2001:db8::9:255];branch=z9hG4bKas3\r\n" +
            "f: \"Alice\" <sip:1001@example.com>;tag=81x2\r\nt: <sip:1002@example.com>\r\ni: abc@host\r\n" +
            "m: \"Alice\" <sip:1001@[2001:db8::1]>\r\nCSeq: 8612 INVITE\r\nc: application/sdp\r\nl: 54\r\n\r\n" +
            "v=0\r\no=- 1 1 IN IP6 2001:db8::20\r\nc=IN IP6 2001:db8::20\r\nignored beyond Content-Length";

        // Parse returns the general message type; a request line makes the result a Request.
        var request = (Request)new SIP3261Parser().Parse(text);

        Assert.Equal(MethodType.Invite, request.RequestLine.Method.Type);
        Assert.Equal(Tuple.Create("2001:db8::10", 5070), request.RequestLine.Uri.GetAddressPort(AddrSpecEx.GetTransportType(request.RequestLine.Uri)));
        // The bracketed IPv6 value of the Via's received parameter comes back without brackets.
        Assert.Equal("2001:db8::9:255", request.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Received)!.Value);
        Assert.Equal("81x2", request.From.Tag);
        Assert.Equal("2001:db8::1", request.GetHeader<Contact>()!.ContactParam[0].Address.Host);
        Assert.Equal(8612, request.CSeq.Number);
        Assert.Equal("abc@host", request.CallID);
        var sdp = SDPMessage.Parse(request.Body);
        Assert.Equal(AddressType.IP6, sdp.Connection.AddressType);
        Assert.Equal("2001:db8::20", sdp.Origin.UnicastAddress);
        // The body is cut at the length given in the l header, so text past it never reaches the
        // SDP parser.
        Assert.DoesNotContain("ignored", request.Body);
    }

    [Fact]
    public void TheDigestCheckMatchesRfc2617AndRefusesAnotherPassword()
    {
        // The example of RFC 2617 3.5.
        var info = new RequestAuthenticationInfo
        {
            AuthName = "Mufasa", Realm = "testrealm@host.com", Nonce = "dcd98b7102dd2f0e8b11d0f600bfb0c093",
            Uri = "/dir/index.html", Qop = "auth", NonceCount = "00000001", CNonce = "0a4f113b", Method = "GET",
            Response = "6629fae49393a05397450978507c4ef1"
        };
        // The second password differs only in the case of one letter, and the check must fail.
        Assert.True(DigestAuthentication.Check(info, "Circle Of Life"));
        Assert.False(DigestAuthentication.Check(info, "Circle of Life"));
    }

    [Fact]
    public void RegisterIsChallengedThenAcceptedWithTheRightPasswordOnly()
    {
        using var server = new SIPServerCore();
        // Authenticate receives the parsed credentials, and the check compares them against the
        // password chosen by user name.
        server.Authenticate = (info, req) => new AuthenticationResult(DigestAuthentication.Check(info, info.AuthName == "1001" ? "p1001" : null!));
        // Port 0 lets the system choose a port; the real endpoint is read back from
        // LocalEndPoints.
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var serverEp = server.LocalEndPoints[0];
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // Receive throws after five seconds, so a request the server drops fails the test instead
        // of blocking it.
        phone.Client.ReceiveTimeout = 5000;
        int port = ((IPEndPoint)phone.Client.LocalEndPoint!).Port;

        Response Register(int cseq, string? authorization)
        {
            // The branch is built from the CSeq, so every attempt is a new transaction. Call-ID
            // and From tag stay the same, so all three attempts belong to one registration.
            string msg = $"REGISTER sip:127.0.0.1:{serverEp.Port} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{port};branch=z9hG4bK{cseq}\r\n" +
                $"From: <sip:1001@127.0.0.1>;tag=a1\r\nTo: <sip:1001@127.0.0.1>\r\nCall-ID: reg1\r\nCSeq: {cseq} REGISTER\r\n" +
                $"Contact: <sip:1001@127.0.0.1:{port}>\r\nExpires: 60\r\n" + (authorization == null ? "" : "Authorization: " + authorization + "\r\n") +
                "Content-Length: 0\r\n\r\n";
            var data = Encoding.UTF8.GetBytes(msg);
            phone.Send(data, data.Length, serverEp);
            var from = new IPEndPoint(IPAddress.Any, 0);
            return (Response)new SIP3261Parser().Parse(Encoding.UTF8.GetString(phone.Receive(ref from)));
        }

        string Credentials(string nonce, string password)
        {
            var info = new RequestAuthenticationInfo { AuthName = "1001", Realm = server.Realm, Nonce = nonce, Uri = $"sip:127.0.0.1:{serverEp.Port}", Method = "REGISTER" };
            // No qop is set, so the response is computed from HA1, the nonce, the method and the
            // URI alone.
            string response = DigestAuthentication.ComputeResponse(DigestAuthentication.HA1("1001", server.Realm, password), info);
            return $"Digest username=\"1001\", realm=\"{server.Realm}\", nonce=\"{nonce}\", uri=\"{info.Uri}\", response=\"{response}\", algorithm=MD5";
        }

        var challenge = Register(1, null);
        Assert.Equal(401, challenge.StatusCode);
        // Substring(6) drops the word Digest before the parameters are parsed. The nonce from this
        // one challenge is reused for both later attempts.
        string nonce = RequestAuthenticationInfo.ParseParams(challenge.GetHeaderValue("WWW-Authenticate")!.Substring(6))["nonce"];

        // A wrong password gives 403, not another 401, and leaves no binding for 1001.
        Assert.Equal(403, Register(2, Credentials(nonce, "wrong")).StatusCode);
        Assert.Empty(server.GetBindings("1001"));

        var ok = Register(3, Credentials(nonce, "p1001"));
        Assert.Equal(200, ok.StatusCode);
        // The binding stores the contact the phone sent, so its port is the phone's own.
        Assert.Equal(port, server.GetBindings("1001").Single().Contact.Port);
    }

    [Fact]
    public void AnInviteIsProxiedToTheRegisteredCalleeAndItsAnswerAndByeFollow()
    {
        // No request is challenged, so the callee can register without credentials.
        using var server = new SIPServerCore { AuthenticationRequired = (user, req) => false };
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbx = server.LocalEndPoints[0];
        using var caller = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var callee = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        caller.Client.ReceiveTimeout = callee.Client.ReceiveTimeout = 5000;
        int a = ((IPEndPoint)caller.Client.LocalEndPoint!).Port, b = ((IPEndPoint)callee.Client.LocalEndPoint!).Port;
        var parser = new SIP3261Parser();

        SIPMessage Exchange(UdpClient from, IPEndPoint to, string text, UdpClient at)
        {
            var data = Encoding.UTF8.GetBytes(text);
            from.Send(data, data.Length, to);
            var remote = new IPEndPoint(IPAddress.Any, 0);
            return parser.Parse(Encoding.UTF8.GetString(at.Receive(ref remote)));
        }

        // Registers 1002 at the callee's port. The reply is read and discarded, but it must arrive
        // before the INVITE is sent.
        Exchange(callee, pbx, $"REGISTER sip:127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{b};branch=z9hG4bKr1\r\nFrom: <sip:1002@127.0.0.1>;tag=b1\r\n" +
            $"To: <sip:1002@127.0.0.1>\r\nCall-ID: r1\r\nCSeq: 1 REGISTER\r\nContact: <sip:1002@127.0.0.1:{b}>\r\nContent-Length: 0\r\n\r\n", callee);

        string sdp = SDPMessage.CreateAudio("127.0.0.1", 40000).ToString();
        // The caller sends the INVITE but it is read at the callee, so this returns only once the
        // server has forwarded it.
        var invite = (Request)Exchange(caller, pbx, $"INVITE sip:1002@127.0.0.1:{pbx.Port} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{a};branch=z9hG4bKi1\r\n" +
            $"From: <sip:1001@127.0.0.1>;tag=a1\r\nTo: <sip:1002@127.0.0.1>\r\nCall-ID: c1\r\nCSeq: 1 INVITE\r\nContact: <sip:1001@127.0.0.1:{a}>\r\n" +
            $"Max-Forwards: 70\r\nContent-Type: application/sdp\r\n\r\n{sdp}", callee);
        // The server rewrote the request URI to the registered contact, so its port is now the
        // callee's rather than the server's.
        Assert.Equal(b, invite.RequestLine.Uri.Port);
        // Forwarding puts the server's own Via above the caller's and lowers Max-Forwards by one,
        // from 70 to 69.
        Assert.Equal(2, invite.GetVias().Count);
        Assert.Equal("69", invite.GetHeaderValue("Max-Forwards"));
        Assert.Equal(40000, SDPMessage.Parse(invite.Body).Media[0].Port);

        // CreateFor builds the 200 from the forwarded INVITE, so it carries both Vias; b2 becomes
        // the callee's To tag.
        var ok = Response.CreateFor(invite, 200, "OK", "b2");
        ok.AddHeader("Contact", $"<sip:1002@127.0.0.1:{b}>");
        var answer = (Response)Exchange(callee, pbx, ok.ToString(), caller);
        Assert.Equal(200, answer.StatusCode);
        // On the way back the server removes its own Via, leaving only the caller's.
        Assert.Single(answer.GetVias());
        // The BYE below sends this Record-Route value back as its Route header.
        string route = answer.GetHeaderValue("Record-Route")!;

        var bye = (Request)Exchange(caller, pbx, $"BYE sip:1002@127.0.0.1:{b} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{a};branch=z9hG4bKb1\r\nRoute: {route}\r\n" +
            $"From: <sip:1001@127.0.0.1>;tag=a1\r\nTo: <sip:1002@127.0.0.1>;tag=b2\r\nCall-ID: c1\r\nCSeq: 2 BYE\r\nContent-Length: 0\r\n\r\n", callee);
        Assert.Equal(MethodType.Bye, bye.RequestLine.Method.Type);
        // The server removes the Route before forwarding, so the callee sees none.
        Assert.Null(bye.GetHeaderValue("Route"));
    }

    [Fact]
    public void ACallOfTheServerIsAnsweredAcknowledgedAndEndedByTheCallee()
    {
        // Default settings are enough here: the server is the one calling, so no registration
        // takes place.
        using var server = new SIPServerCore();
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbx = server.LocalEndPoints[0];
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        phone.Client.ReceiveTimeout = 5000;
        int port = ((IPEndPoint)phone.Client.LocalEndPoint!).Port;
        var parser = new SIP3261Parser();
        var answers = new List<int>();
        Request? bye = null;
        SIPMessage Receive() { var r = new IPEndPoint(IPAddress.Any, 0); return parser.Parse(Encoding.UTF8.GetString(phone.Receive(ref r))); }
        void Send(SIPMessage m) { var d = Encoding.UTF8.GetBytes(m.ToString()); phone.Send(d, d.Length, pbx); }

        // Invite targets the phone's port directly. The SDP factory is handed an address and
        // offers audio on port 5000, the first callback collects each response status, and the
        // second receives the BYE.
        server.Invite(AddrSpec.Parse($"sip:1002@127.0.0.1:{port}"), NameAddr.Parse("<sip:800@127.0.0.1>"),
            address => SDPMessage.CreateAudio(address.ToString(), 5000), r => answers.Add(r.StatusCode), r => bye = r);
        var invite = (Request)Receive();
        Assert.Equal(MethodType.Invite, invite.RequestLine.Method.Type);
        Assert.Equal(5000, SDPMessage.Parse(invite.Body).Media[0].Port);

        // Both responses use tag t1, so they belong to one dialog. The 200 adds a Contact for that
        // dialog.
        Send(Response.CreateFor(invite, 180, "Ringing", "t1"));
        var ok = Response.CreateFor(invite, 200, "OK", "t1");
        ok.AddHeader("Contact", $"<sip:1002@127.0.0.1:{port}>");
        Send(ok);
        var ack = (Request)Receive();
        Assert.Equal(MethodType.Ack, ack.RequestLine.Method.Type);
        // The server's ACK carries the callee's tag from the 200.
        Assert.Equal("t1", ack.To.Tag);
        // The ACK goes out before the 200 reaches the caller's handler.
        SpinWait.SpinUntil(() => answers.Count == 2, 5000);
        Assert.Equal(new[] { 180, 200 }, answers);

        // The callee hangs up, so From and To swap: From is the 200's To with tag t1, and To is
        // the INVITE's From. The request URI is the server's Contact from the INVITE.
        var hangup = new Request(MethodType.Bye, AddrSpec.Parse(invite.GetHeader<Contact>()!.ContactParam[0].Address.ToString()));
        hangup.AddHeader("Via", $"SIP/2.0/UDP 127.0.0.1:{port};branch=z9hG4bKbye");
        hangup.AddHeader("From", ok.To.ToString());
        hangup.AddHeader("To", invite.From.ToString());
        hangup.AddHeader("Call-ID", invite.CallID);
        hangup.AddHeader("CSeq", "2 BYE");
        Send(hangup);
        // The server answers the BYE with 200 and hands it to the second callback given to Invite.
        Assert.Equal(200, ((Response)Receive()).StatusCode);
        Assert.Equal(MethodType.Bye, bye!.RequestLine.Method.Type);
    }

    [Fact]
    public void ACallToAnAppOfTheServerIsAnsweredThereAndEndsOnTheCallersBye()
    {
        using var server = new SIPServerCore { AuthenticationRequired = (user, req) => false };
        bool hungUp = false;
        // Returning false declines the call, and the server then answers 404 itself, as the first
        // INVITE below shows. Returning true means the handler has taken the dialog.
        server.IncomingCall = (request, dialog) =>
        {
            if (request.RequestLine.Uri.User != "800") return false;
            // Subscribed before answering, so the caller's later BYE is seen.
            dialog.HungUp += (s, e) => hungUp = true;
            dialog.Ringing();
            // Ringing and Answer reach the phone as 180 and then 200 with this SDP, in the order
            // they are called.
            dialog.Answer(SDPMessage.CreateAudio("127.0.0.1", 6000));
            return true;
        };
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbx = server.LocalEndPoints[0];
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        phone.Client.ReceiveTimeout = 5000;
        int port = ((IPEndPoint)phone.Client.LocalEndPoint!).Port;
        var parser = new SIP3261Parser();
        Response Receive() { var r = new IPEndPoint(IPAddress.Any, 0); return (Response)parser.Parse(Encoding.UTF8.GetString(phone.Receive(ref r))); }
        void Send(string text) { var d = Encoding.UTF8.GetBytes(text); phone.Send(d, d.Length, pbx); }
        string Headers(string method, int cseq, string toTag) => $"Via: SIP/2.0/UDP 127.0.0.1:{port};branch=z9hG4bK{method}{cseq}\r\nFrom: <sip:1001@127.0.0.1>;tag=a1\r\n" +
            $"To: <sip:{{0}}@127.0.0.1>{toTag}\r\nCall-ID: app1\r\nCSeq: {cseq} {method}\r\nContact: <sip:1001@127.0.0.1:{port}>\r\n";

        // Both INVITEs get the same branch and CSeq from Headers. Replacing this one's Call-ID
        // with none keeps the declined call apart from the answered one.
        Send($"INVITE sip:404@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + string.Format(Headers("INVITE", 1, "").Replace("app1", "none"), "404") + "Content-Length: 0\r\n\r\n");
        Assert.Equal(404, Receive().StatusCode);

        Send($"INVITE sip:800@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + string.Format(Headers("INVITE", 1, ""), "800") + "Content-Length: 0\r\n\r\n");
        Assert.Equal(180, Receive().StatusCode);
        var ok = Receive();
        Assert.Equal(200, ok.StatusCode);
        Assert.Equal(6000, SDPMessage.Parse(ok.Body).Media[0].Port);
        // The server's To tag from the 200 goes on the ACK and the BYE so they match the dialog.
        string tag = ";tag=" + ok.To.Tag;
        Send($"ACK sip:800@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + string.Format(Headers("ACK", 1, tag), "800") + "Content-Length: 0\r\n\r\n");
        // No response is read after the ACK, since an ACK gets none; the next message read is the
        // BYE's 200.
        Send($"BYE sip:800@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + string.Format(Headers("BYE", 2, tag), "800") + "Content-Length: 0\r\n\r\n");
        Assert.Equal(200, Receive().StatusCode);
        Assert.True(hungUp);
    }

    [Fact]
    public void TheAckOfAChallengeEndsAtTheProxyAndOnlyTheAuthorizedInviteReachesTheCallee()
    {
        // Only INVITEs are challenged, so the callee registers without credentials. Authenticate
        // accepts any credentials, so a response value of 0 passes.
        using var server = new SIPServerCore { AuthenticationRequired = (user, req) => req.RequestLine.Method.Type == MethodType.Invite };
        server.Authenticate = (info, req) => new AuthenticationResult(true);
        server.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbx = server.LocalEndPoints[0];
        using var caller = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var callee = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        caller.Client.ReceiveTimeout = callee.Client.ReceiveTimeout = 5000;
        int a = ((IPEndPoint)caller.Client.LocalEndPoint!).Port, b = ((IPEndPoint)callee.Client.LocalEndPoint!).Port;
        var parser = new SIP3261Parser();
        void Send(UdpClient from, string text) { var d = Encoding.UTF8.GetBytes(text); from.Send(d, d.Length, pbx); }
        SIPMessage Receive(UdpClient at) { var r = new IPEndPoint(IPAddress.Any, 0); return parser.Parse(Encoding.UTF8.GetString(at.Receive(ref r))); }
        // Every caller message shares Call-ID c9 and From tag a1. The branch follows the CSeq, so
        // the ACK of the 407 reuses the first INVITE's branch, as an ACK of a failure response
        // does.
        string Dialog(string method, int cseq, string toTag) => $"Via: SIP/2.0/UDP 127.0.0.1:{a};branch=z9hG4bKc{cseq}\r\nFrom: <sip:1001@127.0.0.1>;tag=a1\r\n" +
            $"To: <sip:1002@127.0.0.1>{toTag}\r\nCall-ID: c9\r\nCSeq: {cseq} {method}\r\nContact: <sip:1001@127.0.0.1:{a}>\r\nMax-Forwards: 70\r\n";

        Send(callee, $"REGISTER sip:127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{b};branch=z9hG4bKr9\r\nFrom: <sip:1002@127.0.0.1>;tag=b1\r\n" +
            $"To: <sip:1002@127.0.0.1>\r\nCall-ID: r9\r\nCSeq: 1 REGISTER\r\nContact: <sip:1002@127.0.0.1:{b}>\r\nContent-Length: 0\r\n\r\n");
        // This 200 for the REGISTER is the callee's first message, so anything read there later
        // came from the server.
        Assert.Equal(200, ((Response)Receive(callee)).StatusCode);

        Send(caller, $"INVITE sip:1002@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + Dialog("INVITE", 1, "") + "Content-Length: 0\r\n\r\n");
        var challenge = (Response)Receive(caller);
        Assert.Equal(407, challenge.StatusCode);
        // The challenge comes as a 407 carrying Proxy-Authenticate, and its nonce is sent back in
        // Proxy-Authorization.
        string nonce = RequestAuthenticationInfo.ParseParams(challenge.GetHeaderValue("Proxy-Authenticate")!.Substring(6))["nonce"];
        // The ACK ends at the server; the next read at the callee shows it was not forwarded.
        Send(caller, $"ACK sip:1002@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + Dialog("ACK", 1, ";tag=" + challenge.To.Tag) + "Content-Length: 0\r\n\r\n");
        Send(caller, $"INVITE sip:1002@127.0.0.1:{pbx.Port} SIP/2.0\r\n" + Dialog("INVITE", 2, "") +
            $"Proxy-Authorization: Digest username=\"1001\", realm=\"{server.Realm}\", nonce=\"{nonce}\", uri=\"sip:1002@127.0.0.1\", response=\"0\"\r\nContent-Length: 0\r\n\r\n");

        // After registering, the callee's first message is the INVITE with CSeq 2, so neither the
        // challenged INVITE nor its ACK came through.
        var first = (Request)Receive(callee);
        Assert.Equal(MethodType.Invite, first.RequestLine.Method.Type);
        Assert.Equal(2, first.CSeq.Number);
    }
}
