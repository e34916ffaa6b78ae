// Stand-in for the absent VoIP SDK: SDP session descriptions (RFC 4566) for the offer/answer of calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Parses SDP text line by line into an origin, a session name, a session connection and a list
    /// of media sections, and writes it back with CRLF line ends. Parse remembers the current m=
    /// section, so later c= and a= lines attach to it. A c= line before any m= goes to the session,
    /// and a= lines before any m= are dropped. GetMediaAddress prefers a media's own connection
    /// over the session's. CreateAudio builds a single audio section and picks IP6 when the address
    /// contains a colon. SIPMessageSDPParser fills a message's SDP only when its Content-Type
    /// starts with application/sdp and its body is not empty.
    /// </summary>
    public enum AddressType { IP4, IP6 }

    public class SDPConnectionAddress
    {
        public string Address { get; set; }
    }

    public class SDPConnection
    {
        public AddressType AddressType { get; set; }
        public SDPConnectionAddress ConnectionAddress { get; set; }
    }

    public class SDPOrigin
    {
        public string UserName { get; set; }
        public string SessionId { get; set; }
        public string SessionVersion { get; set; }
        public AddressType AddrType { get; set; }
        public string UnicastAddress { get; set; }
    }

    /// <summary>One m= line with its payload types and rtpmap/fmtp/direction attributes.</summary>
    public class SDPMedia
    {
        public string MediaType { get; set; }
        public int Port { get; set; }
        public string Protocol { get; set; }
        public List<int> PayloadTypes { get; private set; }
        public List<string> Attributes { get; private set; }
        public SDPConnection Connection { get; set; }

        public SDPMedia() { PayloadTypes = new List<int>(); Attributes = new List<string>(); Protocol = "RTP/AVP"; }

        /// <summary>sendrecv, sendonly, recvonly or inactive (sendrecv when none is given).</summary>
        public string Direction
        {
            get { return Attributes.FirstOrDefault(a => a == "sendrecv" || a == "sendonly" || a == "recvonly" || a == "inactive") ?? "sendrecv"; }
        }
    }

    public class SDPMessage
    {
        public SDPOrigin Origin { get; set; }
        public string SessionName { get; set; }
        public SDPConnection Connection { get; set; }
        public List<SDPMedia> Media { get; private set; }

        public SDPMessage() { Media = new List<SDPMedia>(); SessionName = "-"; }

        static AddressType ParseAddrType(string s) { return s == "IP6" ? AddressType.IP6 : AddressType.IP4; }

        public static SDPMessage Parse(string text)
        {
            var sdp = new SDPMessage();
            SDPMedia media = null;
            foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length < 2 || line[1] != '=') continue;
                string v = line.Substring(2);
                string[] f = v.Split(' ');
                switch (line[0])
                {
                    case 'o':
                        if (f.Length >= 6)
                            sdp.Origin = new SDPOrigin { UserName = f[0], SessionId = f[1], SessionVersion = f[2], AddrType = ParseAddrType(f[4]), UnicastAddress = f[5] };
                        break;
                    case 's': sdp.SessionName = v; break;
                    case 'c':
                        if (f.Length >= 3)
                        {
                            var c = new SDPConnection { AddressType = ParseAddrType(f[1]), ConnectionAddress = new SDPConnectionAddress { Address = f[2].Split('/')[0] } };
                            if (media == null) sdp.Connection = c; else media.Connection = c;
                        }
                        break;
                    case 'm':
                        media = new SDPMedia { MediaType = f[0], Port = int.Parse(f[1].Split('/')[0], CultureInfo.InvariantCulture), Protocol = f.Length > 2 ? f[2] : "RTP/AVP" };
                        for (int i = 3; i < f.Length; i++) { int pt; if (int.TryParse(f[i], out pt)) media.PayloadTypes.Add(pt); }
                        sdp.Media.Add(media);
                        break;
                    case 'a':
                        if (media != null) media.Attributes.Add(v);
                        break;
                }
            }
            return sdp;
        }

        /// <summary>The media's own c= line, else the session's.</summary>
        public string GetMediaAddress(SDPMedia media)
        {
            var c = media.Connection ?? Connection;
            return c == null ? null : c.ConnectionAddress.Address;
        }

        /// <summary>An audio offer/answer: G.711 mu-law (0), A-law (8) and telephone-event (101).</summary>
        public static SDPMessage CreateAudio(string address, int port, string direction = "sendrecv")
        {
            var type = address.Contains(':') ? AddressType.IP6 : AddressType.IP4;
            string id = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
            var sdp = new SDPMessage
            {
                Origin = new SDPOrigin { UserName = "-", SessionId = id, SessionVersion = id, AddrType = type, UnicastAddress = address },
                Connection = new SDPConnection { AddressType = type, ConnectionAddress = new SDPConnectionAddress { Address = address } }
            };
            var m = new SDPMedia { MediaType = "audio", Port = port };
            m.PayloadTypes.AddRange(new[] { 0, 8, 101 });
            m.Attributes.AddRange(new[] { "rtpmap:0 PCMU/8000", "rtpmap:8 PCMA/8000", "rtpmap:101 telephone-event/8000", "fmtp:101 0-15", direction });
            sdp.Media.Add(m);
            return sdp;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("v=0\r\n");
            if (Origin != null)
                sb.Append("o=").Append(Origin.UserName).Append(' ').Append(Origin.SessionId).Append(' ').Append(Origin.SessionVersion)
                  .Append(" IN ").Append(Origin.AddrType).Append(' ').Append(Origin.UnicastAddress).Append("\r\n");
            sb.Append("s=").Append(SessionName).Append("\r\n");
            if (Connection != null) sb.Append("c=IN ").Append(Connection.AddressType).Append(' ').Append(Connection.ConnectionAddress.Address).Append("\r\n");
            sb.Append("t=0 0\r\n");
            foreach (var m in Media)
            {
                sb.Append("m=").Append(m.MediaType).Append(' ').Append(m.Port).Append(' ').Append(m.Protocol);
                foreach (var pt in m.PayloadTypes) sb.Append(' ').Append(pt);
                sb.Append("\r\n");
                if (m.Connection != null) sb.Append("c=IN ").Append(m.Connection.AddressType).Append(' ').Append(m.Connection.ConnectionAddress.Address).Append("\r\n");
                foreach (var a in m.Attributes) sb.Append("a=").Append(a).Append("\r\n");
            }
            return sb.ToString();
        }
    }

    public interface ISDPParser
    {
        SDPMessage Parse(string text);
    }

    public class SDPParserEx : ISDPParser
    {
        public SDPMessage Parse(string text) { return SDPMessage.Parse(text); }
    }

    public class SIP3261ParserEx : SIP3261Parser { }

    /// <summary>Reads the SDP body of a message whose Content-Type is application/sdp into its SDP.</summary>
    public class SIPMessageSDPParser
    {
        readonly ISDPParser _parser;

        public SIPMessageSDPParser(DependencyContainer container)
        {
            _parser = container.Resolve<ISDPParser>();
        }

        public void ParseSDP(SIPMessage message)
        {
            if (message == null) return;
            string type = message.GetHeaderValue("Content-Type");
            if (type == null || !type.Trim().StartsWith("application/sdp", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(message.Body)) return;
            message.SDP = _parser.Parse(message.Body);
        }
    }
}
