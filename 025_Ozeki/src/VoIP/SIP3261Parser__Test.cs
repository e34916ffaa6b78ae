/*
 * Runs five checks that SIP messages with bracketed IPv6 addresses are parsed correctly. Each
 * check builds a raw message, parses it, compares the addresses and ports it gets back with
 * expected values, and throws on the first mismatch. The checks share no state, and each one
 * creates its own parser. The SDP check gets its parsers from a DependencyContainer that
 * RegisterParsers fills first, because that check needs SIP and SDP parsing wired together.
 */
using System;
using System.Linq;
using System.Net;

using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    class SIP3261Parser__Test
    {
        /// <summary>
        /// Runs the checks one after another with no return value. Success means nothing was
        /// thrown, and an exception from one check stops the checks after it.
        /// </summary>
        public static void RunTest()
        {
            TestValidSipMessageWithIPv6Ref_IPv6Good();
            TestPortUnambiguousInSipUri_PortUnambiguous();
            TestIPv6RefDelimInViaHeader_ViaReceivedParamWithDelim();
            TestIPv6RefDelimInViaHeader_ViaReceivedParamNoDelim();
            TestSipReqWithIPv6AddrInSdp_IPv6InSdp();
        }

        /// <summary>
        /// Covers three places where an IPv6 reference appears in brackets: the Request-URI host,
        /// the Via sent-by, and the Contact URI.
        /// </summary>
        private static void TestValidSipMessageWithIPv6Ref_IPv6Good()
        {
            // The raw string's indentation is stripped relative to the closing quotes. Trim then
            // removes the leading blank line and trailing whitespace, so the text starts at the
            // request line.
            string sipMessageStr = """
            
            REGISTER sip:[2001:db8::10] SIP/2.0
            To: sip:user@example.com
            From: sip:user@example.com;tag=81x2
            Via: SIP/2.0/UDP [2001:db8::9:1];branch=z9hG4bKas3-111
            Call-ID: SSG9559905523997077@hlau_4100
            Max-Forwards: 70
            Contact: "Caller" <sip:caller@[2001:db8::1]>
            CSeq: 98176 REGISTER
            Content-Length: 0

            """.Trim();

            SIP3261Parser parser = new SIP3261Parser();
            // If the result is not a Request, the `as` cast gives null. The `request!` on the next
            // use then throws, and that also counts as a failure.
            Request? request = parser.Parse(sipMessageStr) as Request;

            // for ParseRequestLine()
            TransportType reqLineTransport = AddrSpecEx.GetTransportType(request!.RequestLine.Uri);
            // The transport is taken from the URI first because GetAddressPort needs it. The URI
            // has no port, so the expected 5060 checks that a default port is filled in.
            var reqLineHostPort = request.RequestLine.Uri.GetAddressPort(reqLineTransport);
            // Item1 is wrapped in brackets here, so the check passes only when the parsed host
            // comes back without brackets.
            IPEndPoint actReqLineIpEp = IPEndPoint.Parse($"[{reqLineHostPort.Item1}]:{reqLineHostPort.Item2}");
            IPEndPoint expReqLineIpEp = IPEndPoint.Parse("[2001:db8::10]:5060");

            // IPEndPoint equality compares both address and port, so differently written forms of
            // the same address still match.
            if (actReqLineIpEp.Equals(expReqLineIpEp) == false)
                throw new Exception("Request-URI IPv6 host parsed incorrectly.");

            // for ParseVia()
            if (IPAddress.Parse(request.GetFirstVia().SentBy.Item1).Equals(IPAddress.Parse("2001:db8::9:1")) == false)
                throw new Exception("Via header sent-by IPv6 address parsed incorrectly.");

            // for ParseContact()
            ContactParam uac = request.GetHeader<Contact>().ContactParam.First();
            TransportType contactTransport = AddrSpecEx.GetTransportType(uac.Address);
            // Comparing IPAddress values instead of strings lets an equivalent textual form of
            // 2001:db8::1 pass.
            if (IPAddress.Parse(uac.Address.GetAddressPort(contactTransport).Item1).Equals(IPAddress.Parse("2001:db8::1")) == false)
                throw new Exception("Contact header IPv6 address parsed incorrectly.");
        }

        /// <summary>
        /// The host here is followed by :5070. The check makes sure the closing bracket separates
        /// the port, so it is not read as another address group.
        /// </summary>
        private static void TestPortUnambiguousInSipUri_PortUnambiguous()
        {
            string sipMessageStr = """
            
            REGISTER sip:[2001:db8::10]:5070 SIP/2.0
            To: sip:user@example.com
            From: sip:user@example.com;tag=81x2
            Via: SIP/2.0/UDP [2001:db8::9:1];branch=z9hG4bKas3-111
            Call-ID: SSG9559905523997077@hlau_4100
            Contact: "Caller" <sip:caller@[2001:db8::1]>
            Max-Forwards: 70
            CSeq: 98176 REGISTER
            Content-Length: 0

            """.Trim();

            SIP3261Parser parser = new SIP3261Parser();
            Request? request = parser.Parse(sipMessageStr) as Request;

            // for ParseRequestLine()
            TransportType reqLineTransport = AddrSpecEx.GetTransportType(request!.RequestLine.Uri);
            var requestLineHostPort = request!.RequestLine.Uri.GetAddressPort(reqLineTransport);
            IPEndPoint actReqLineIpEp = IPEndPoint.Parse($"[{requestLineHostPort.Item1}]:{requestLineHostPort.Item2}");
            // The expected port is the explicit 5070, not the 5060 default checked in the previous
            // test.
            IPEndPoint expReqLineIpEp = IPEndPoint.Parse("[2001:db8::10]:5070");

            if (actReqLineIpEp.Equals(expReqLineIpEp) == false)
                throw new Exception("Request-URI IPv6 host parsed incorrectly.");
        }

        /// <summary>
        /// The Via received parameter is written in brackets. Its value must still resolve to the
        /// same address as the plain form 2001:db8::9:255.
        /// </summary>
        private static void TestIPv6RefDelimInViaHeader_ViaReceivedParamWithDelim()
        {
            string sipMessageStr = """
            
            BYE sip:[2001:db8::10] SIP/2.0
            To: sip:user@example.com;tag=bd76ya
            From: sip:user@example.com;tag=81x2
            Via: SIP/2.0/UDP [2001:db8::9:1];received=[2001:db8::9:255];branch=z9hG4bKas3-111
            Call-ID: SSG9559905523997077@hlau_4100
            Max-Forwards: 70
            CSeq: 321 BYE
            Content-Length: 0

            """.Trim();

            SIP3261Parser parser = new SIP3261Parser();
            Request? request = parser.Parse(sipMessageStr) as Request;

            // for ParseVia()
            IPAddress? actViaReceivedParam = IPAddress.Parse(request!.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Received)!.Value);

            if(actViaReceivedParam.Equals(IPAddress.Parse("2001:db8::9:255")) == false)
                throw new Exception("Via header IPv6 address parsed incorrectly.");
        }

        /// <summary>
        /// The received value here has no brackets. The colons inside it must not cut the parameter
        /// short before ;branch.
        /// </summary>
        private static void TestIPv6RefDelimInViaHeader_ViaReceivedParamNoDelim()
        {
            string sipMessageStr = """
            
            OPTIONS sip:[2001:db8::10] SIP/2.0
            To: sip:user@example.com
            From: sip:user@example.com;tag=81x2
            Via: SIP/2.0/UDP [2001:db8::9:1];received=2001:db8::9:255;branch=z9hG4bKas3
            Call-ID: SSG95523997077@hlau_4100
            Max-Forwards: 70
            Contact: "Caller" <sip:caller@[2001:db8::9:1]>
            CSeq: 921 OPTIONS
            Content-Length: 0

            """.Trim();

            SIP3261Parser parser = new SIP3261Parser();
            Request? request = parser.Parse(sipMessageStr) as Request;

            // for ParseVia()
            IPAddress? actViaReceivedParam = IPAddress.Parse(request!.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Received)!.Value);

            if (actViaReceivedParam.Equals(IPAddress.Parse("2001:db8::9:255")) == false)
                throw new Exception("Via header IPv6 address parsed incorrectly.");
        }

        /// <summary>
        /// Checks that IP6 addresses in the SDP body's c= and o= lines are recognised, both by
        /// address type and by value.
        /// </summary>
        private static void TestSipReqWithIPv6AddrInSdp_IPv6InSdp()
        {
            string sipMessageStr = """
            
            INVITE sip:user@[2001:db8::10] SIP/2.0
            To: sip:user@[2001:db8::10]
            From: sip:user@example.com;tag=81x2
            Via: SIP/2.0/UDP [2001:db8::20];branch=z9hG4bKas3-111
            Call-ID: SSG9559905523997077@hlau_4100
            Contact: "Caller" <sip:caller@[2001:db8::20]>
            CSeq: 8612 INVITE
            Max-Forwards: 70
            Content-Type: application/sdp
            Content-Length: 268

            v=0
            o=assistant 971731711378798081 0 IN IP6 2001:db8::20
            s=Live video feed for today's meeting
            c=IN IP6 2001:db8::20
            t=3338481189 3370017201
            m=audio 6000 RTP/AVP 2
            a=rtpmap:2 G726-32/8000
            m=video 6024 RTP/AVP 107
            a=rtpmap:107 H263-1998/90000

            """.Trim();

            // A container is used so that SIPMessageSDPParser receives the other parsers
            // registered in RegisterParsers.
            DependencyContainer container = new DependencyContainer();
            RegisterParsers(container); 
            // This resolves to SIP3261ParserEx rather than the SIP3261Parser used by the other
            // checks.
            ISIPParser parser = container.Resolve<ISIPParser>();

            SIPMessageSDPParser sipMessageSdpParser = container.Resolve<SIPMessageSDPParser>();
            Request? request = parser.Parse(sipMessageStr) as Request;

            // if sdp parsing fails, this line will throw an exception
            sipMessageSdpParser.ParseSDP(request);

            // The null-conditional access leaves sdpMessage null if ParseSDP did not attach an
            // SDP. The `sdpMessage!` that follows then throws.
            SDPMessage? sdpMessage = request?.SDP;

            IPAddress sdpConnAddr = IPAddress.Parse(sdpMessage!.Connection.ConnectionAddress.Address);

            // Both conditions must hold. An IP4 address type fails even if the address text
            // matches.
            if (sdpMessage?.Connection.AddressType != AddressType.IP6 || sdpConnAddr.Equals(IPAddress.Parse("2001:db8::20")) == false)
                throw new Exception("Invalid SDP connection address.");

            IPAddress sdpOriginAddr = IPAddress.Parse(sdpMessage!.Origin.UnicastAddress);

            if (sdpMessage?.Origin.AddrType != AddressType.IP6 || sdpOriginAddr.Equals(IPAddress.Parse("2001:db8::20")) == false)
                throw new Exception("Invalid SDP origin address.");
        }

        /// <summary>
        /// Registers a factory for each parser type. SIPMessageSDPParser is given the container
        /// itself, so these registrations must exist before it is resolved.
        /// </summary>
        private static void RegisterParsers(DependencyContainer container)
        {
            container.AddDependency<ISIPParser>(() => new SIP3261ParserEx(), true);
            container.AddDependency<ISDPParser>(() => new SDPParserEx(), true);
            container.AddDependency<ISIPMessageValidator>(() => new SIPMessageValidator(), true);
            container.AddDependency<ApplicationDtmfRelayParser>(() => new ApplicationDtmfRelayParser(), true);
            container.AddDependency<ApplicationDtmfParser>(() => new ApplicationDtmfParser(), true);
            container.AddDependency<SIPMessageSDPParser>(() => new SIPMessageSDPParser(container), true);
        }

    }
}
