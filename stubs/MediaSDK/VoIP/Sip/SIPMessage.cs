// Stand-in for the absent VoIP SDK: SIP messages (RFC 3261) read from and written to text.
// Only what the program's callers use; the parser keeps unknown headers as plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Ozeki.Network;

namespace Ozeki.Network
{
    /// <summary>
    /// Reads and writes SIP messages. SIP3261Parser splits the head from the body at the first
    /// empty line and joins folded header lines. It builds a Response when the start line begins
    /// with SIP/ and a Request otherwise. It keeps headers in order, expanding compact names such
    /// as v, and trims a longer body to the Content-Length byte count. From, To, CSeq, Via and
    /// Contact are parsed anew from the header text on each access, so changes go through
    /// AddHeader, SetHeader or RemoveHeader. ToString skips stored Content-Length headers and
    /// writes one counted from the UTF-8 body, or from the SDP when the body is empty.
    /// </summary>
    public enum TransportType { Udp, Tcp, Tls }

    public static class TransportTypeEx
    {
        /// <summary>5061 for TLS, else 5060.</summary>
        public static int GetDefaultPort(this TransportType transportType)
        {
            return transportType == TransportType.Tls ? 5061 : 5060;
        }
    }

    /// <summary>Where a message came from or goes to: the remote end point and the transport.</summary>
    public class TransportInfo
    {
        public IPEndPoint RemoteEndPoint { get; private set; }
        public IPEndPoint LocalEndPoint { get; private set; }
        public TransportType TransportType { get; private set; }
        public TransportType Protocol { get { return TransportType; } }

        public TransportInfo(IPEndPoint remoteEndPoint, TransportType transportType, IPEndPoint localEndPoint = null)
        {
            RemoteEndPoint = remoteEndPoint;
            TransportType = transportType;
            LocalEndPoint = localEndPoint;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TransportInfo;
            return other != null && Equals(RemoteEndPoint, other.RemoteEndPoint) && TransportType == other.TransportType;
        }

        public override int GetHashCode()
        {
            return (RemoteEndPoint == null ? 0 : RemoteEndPoint.GetHashCode()) ^ (int)TransportType;
        }

        public override string ToString()
        {
            return TransportType + "://" + RemoteEndPoint;
        }
    }
}

namespace Ozeki.VoIP
{
    public enum MethodType { Unknown, Invite, Ack, Bye, Cancel, Register, Options, Info, Message, Refer, Notify, Subscribe, Update, Prack }

    public class Method
    {
        public MethodType Type { get; private set; }
        public string Name { get; private set; }

        public Method(string name)
        {
            Name = name.ToUpperInvariant();
            MethodType type;
            Type = Enum.TryParse(name, true, out type) ? type : MethodType.Unknown;
        }

        public Method(MethodType type) : this(type.ToString()) { }

        public override string ToString() { return Name; }
    }

    public enum AddrSpecType { Sip, Sips, Tel }

    /// <summary>A SIP URI: sip:user@host:port;params. IPv6 hosts are kept without brackets.</summary>
    public class AddrSpec
    {
        public AddrSpecType Type { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public Dictionary<string, string> Parameters { get; private set; }

        public AddrSpec() { Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        public AddrSpec(AddrSpecType type, string user, string host, int port = 0) : this()
        {
            Type = type; User = user; Host = host; Port = port;
        }

        public static AddrSpec Parse(string text)
        {
            var a = new AddrSpec();
            text = text.Trim();
            int colon = text.IndexOf(':');
            string scheme = colon < 0 ? "sip" : text.Substring(0, colon).ToLowerInvariant();
            a.Type = scheme == "sips" ? AddrSpecType.Sips : scheme == "tel" ? AddrSpecType.Tel : AddrSpecType.Sip;
            string rest = colon < 0 ? text : text.Substring(colon + 1);
            int q = rest.IndexOf('?');
            if (q >= 0) rest = rest.Substring(0, q);
            string[] parts = rest.Split(';');
            string hostPart = parts[0];
            for (int i = 1; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq < 0) a.Parameters[parts[i]] = null;
                else a.Parameters[parts[i].Substring(0, eq)] = parts[i].Substring(eq + 1);
            }
            int at = hostPart.LastIndexOf('@');
            if (at >= 0)
            {
                a.User = hostPart.Substring(0, at);
                int pw = a.User.IndexOf(':');
                if (pw >= 0) a.User = a.User.Substring(0, pw);
                hostPart = hostPart.Substring(at + 1);
            }
            if (a.Type == AddrSpecType.Tel)
            {
                a.User = hostPart;
                return a;
            }
            var hp = SIPMessage.SplitHostPort(hostPart);
            a.Host = hp.Item1;
            a.Port = hp.Item2;
            return a;
        }

        /// <summary>Host and port to send to; without a port 5060 (5061 for TLS).</summary>
        public Tuple<string, int> GetAddressPort(TransportType transport)
        {
            int port = Port;
            if (port == 0) port = transport == TransportType.Tls ? 5061 : 5060;
            return Tuple.Create(Host, port);
        }

        public SIPAddress ToSIPAddress()
        {
            return new SIPAddress(Type, null, User, HostPort);
        }

        public string HostPort
        {
            get
            {
                string host = Host != null && Host.Contains(':') ? "[" + Host + "]" : Host;
                return Port > 0 ? host + ":" + Port : host;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Type == AddrSpecType.Sips ? "sips:" : Type == AddrSpecType.Tel ? "tel:" : "sip:");
            if (Type == AddrSpecType.Tel) return sb.Append(User).ToString();
            if (!string.IsNullOrEmpty(User)) sb.Append(User).Append('@');
            sb.Append(HostPort);
            foreach (var p in Parameters) sb.Append(';').Append(p.Key).Append(p.Value == null ? "" : "=" + p.Value);
            return sb.ToString();
        }
    }

    public static class AddrSpecEx
    {
        /// <summary>The transport parameter of the URI; sips means TLS; else UDP.</summary>
        public static TransportType GetTransportType(AddrSpec addrSpec)
        {
            string t;
            if (addrSpec.Parameters.TryGetValue("transport", out t) && t != null)
            {
                if (t.Equals("tcp", StringComparison.OrdinalIgnoreCase)) return TransportType.Tcp;
                if (t.Equals("tls", StringComparison.OrdinalIgnoreCase)) return TransportType.Tls;
            }
            return addrSpec.Type == AddrSpecType.Sips ? TransportType.Tls : TransportType.Udp;
        }
    }

    /// <summary>A SIP identity: display name, user and host[:port].</summary>
    public class SIPParam
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public SIPParam() { }

        public SIPParam(string name, string value) { Name = name; Value = value; }
    }

    public class SIPAddress
    {
        public AddrSpecType AddrSpecType { get; set; }
        public List<SIPParam> Parameters { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string HostPort { get; set; }

        public SIPAddress() { Parameters = new List<SIPParam>(); }

        public SIPAddress(string userName, string hostPort) : this(AddrSpecType.Sip, null, userName, hostPort) { }

        public SIPAddress(string displayName, string userName, string hostPort) : this(AddrSpecType.Sip, displayName, userName, hostPort) { }

        public SIPAddress(AddrSpecType type, string displayName, string userName, string hostPort)
        {
            AddrSpecType = type; DisplayName = displayName; UserName = userName; HostPort = hostPort;
            Parameters = new List<SIPParam>();
        }

        public void SetHostPort(string hostPort) { HostPort = hostPort; }

        /// <summary>Same user at the same host and port (display names and parameters aside).</summary>
        public bool ContactCompare(SIPAddress other)
        {
            return other != null && string.Equals(UserName, other.UserName) && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase)
                && (Port == 0 ? 5060 : Port) == (other.Port == 0 ? 5060 : other.Port);
        }

        /// <summary>host:port of the address.</summary>
        public string Address { get { return HostPort; } }

        public string Host { get { return string.IsNullOrEmpty(HostPort) ? HostPort : SIPMessage.SplitHostPort(HostPort).Item1; } }

        public int Port { get { return string.IsNullOrEmpty(HostPort) ? 0 : SIPMessage.SplitHostPort(HostPort).Item2; } }

        public string AsRequestUri() { return ToAddrSpec().ToString(); }

        public AddrSpec ToAddrSpec()
        {
            return AddrSpec.Parse((AddrSpecType == AddrSpecType.Sips ? "sips:" : "sip:") + (string.IsNullOrEmpty(UserName) ? "" : UserName + "@") + HostPort);
        }

        public override bool Equals(object obj)
        {
            var o = obj as SIPAddress;
            return o != null && string.Equals(UserName, o.UserName) && string.Equals(HostPort, o.HostPort, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (UserName ?? "").GetHashCode() ^ (HostPort ?? "").ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            string uri = ToAddrSpec().ToString();
            return string.IsNullOrEmpty(DisplayName) ? uri : "\"" + DisplayName + "\" <" + uri + ">";
        }
    }

    /// <summary>name-addr of From, To and Contact: "Name" &lt;uri&gt;;params.</summary>
    public class NameAddr
    {
        public string DisplayName { get; set; }
        public AddrSpec Address { get; set; }
        public Dictionary<string, string> Parameters { get; private set; }

        public NameAddr() { Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        public NameAddr(string displayName, AddrSpec address) : this() { DisplayName = displayName; Address = address; }

        public string Tag
        {
            get { string t; return Parameters.TryGetValue("tag", out t) ? t : null; }
            set { if (value == null) Parameters.Remove("tag"); else Parameters["tag"] = value; }
        }

        public static NameAddr Parse(string text)
        {
            var n = new NameAddr();
            text = text.Trim();
            string paramPart;
            int lt = text.IndexOf('<');
            if (lt >= 0)
            {
                int gt = text.IndexOf('>', lt);
                n.DisplayName = text.Substring(0, lt).Trim().Trim('"');
                if (n.DisplayName.Length == 0) n.DisplayName = null;
                n.Address = AddrSpec.Parse(text.Substring(lt + 1, gt - lt - 1));
                paramPart = text.Substring(gt + 1);
            }
            else
            {
                // without brackets the URI's parameters belong to the header
                int semi = text.IndexOf(';');
                n.Address = AddrSpec.Parse(semi < 0 ? text : text.Substring(0, semi));
                paramPart = semi < 0 ? "" : text.Substring(semi);
            }
            foreach (var p in paramPart.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = p.IndexOf('=');
                if (eq < 0) n.Parameters[p.Trim()] = null;
                else n.Parameters[p.Substring(0, eq).Trim()] = p.Substring(eq + 1).Trim();
            }
            return n;
        }

        public SIPAddress ToSIPAddress()
        {
            var s = Address.ToSIPAddress();
            s.DisplayName = DisplayName;
            return s;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(DisplayName)) sb.Append('"').Append(DisplayName).Append("\" ");
            sb.Append('<').Append(Address).Append('>');
            foreach (var p in Parameters) sb.Append(';').Append(p.Key).Append(p.Value == null ? "" : "=" + p.Value);
            return sb.ToString();
        }
    }

    public class ContactParam : NameAddr
    {
        public int? Expires
        {
            get { string e; int v; return Parameters.TryGetValue("expires", out e) && int.TryParse(e, out v) ? v : null; }
        }
    }

    public class Contact
    {
        public List<ContactParam> ContactParam { get; private set; }
        public bool IsStar { get; private set; }

        public Contact() { ContactParam = new List<ContactParam>(); }

        public static Contact Parse(IEnumerable<string> values)
        {
            var c = new Contact();
            foreach (var v in values)
            {
                foreach (var item in SIPMessage.SplitList(v))
                {
                    if (item.Trim() == "*") { c.IsStar = true; continue; }
                    var n = NameAddr.Parse(item);
                    var cp = new ContactParam { DisplayName = n.DisplayName, Address = n.Address };
                    foreach (var p in n.Parameters) cp.Parameters[p.Key] = p.Value;
                    c.ContactParam.Add(cp);
                }
            }
            return c;
        }
    }

    public enum ViaParamsType { Branch, Received, RPort, Maddr, Ttl, Other }

    public class ViaParam
    {
        public ViaParamsType Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ViaParams
    {
        public List<ViaParam> Params { get; private set; }
        public ViaParams() { Params = new List<ViaParam>(); }

        public ViaParam GetParam(ViaParamsType type)
        {
            return Params.FirstOrDefault(p => p.Type == type);
        }
    }

    /// <summary>One Via entry: SIP/2.0/UDP host:port;branch=...</summary>
    public class Via
    {
        public string Transport { get; set; }
        public Tuple<string, int> SentBy { get; set; }
        public ViaParams FirstViaParam { get; private set; }

        public Via() { FirstViaParam = new ViaParams(); }

        public string Branch
        {
            get { var p = FirstViaParam.GetParam(ViaParamsType.Branch); return p == null ? null : p.Value; }
        }

        public static Via Parse(string text)
        {
            var v = new Via();
            text = text.Trim();
            int sp = text.IndexOfAny(new[] { ' ', '\t' });
            string proto = text.Substring(0, sp);
            v.Transport = proto.Substring(proto.LastIndexOf('/') + 1).ToUpperInvariant();
            string rest = text.Substring(sp).Trim();
            string[] parts = rest.Split(';');
            v.SentBy = SIPMessage.SplitHostPort(parts[0].Trim());
            for (int i = 1; i < parts.Length; i++)
            {
                string p = parts[i].Trim();
                int eq = p.IndexOf('=');
                string name = eq < 0 ? p : p.Substring(0, eq);
                string value = eq < 0 ? null : p.Substring(eq + 1);
                ViaParamsType type;
                switch (name.ToLowerInvariant())
                {
                    case "branch": type = ViaParamsType.Branch; break;
                    case "received": type = ViaParamsType.Received; value = value == null ? null : value.Trim('[', ']'); break;
                    case "rport": type = ViaParamsType.RPort; break;
                    case "maddr": type = ViaParamsType.Maddr; break;
                    case "ttl": type = ViaParamsType.Ttl; break;
                    default: type = ViaParamsType.Other; break;
                }
                v.FirstViaParam.Params.Add(new ViaParam { Type = type, Name = name, Value = value });
            }
            return v;
        }

        public void SetParam(ViaParamsType type, string name, string value)
        {
            var p = FirstViaParam.GetParam(type);
            if (p == null) FirstViaParam.Params.Add(new ViaParam { Type = type, Name = name, Value = value });
            else p.Value = value;
        }

        public override string ToString()
        {
            string host = SentBy.Item1.Contains(':') ? "[" + SentBy.Item1 + "]" : SentBy.Item1;
            var sb = new StringBuilder("SIP/2.0/" + Transport + " " + host + (SentBy.Item2 > 0 ? ":" + SentBy.Item2 : ""));
            foreach (var p in FirstViaParam.Params) sb.Append(';').Append(p.Name).Append(p.Value == null ? "" : "=" + p.Value);
            return sb.ToString();
        }
    }

    public class CSeq
    {
        public int Number { get; set; }
        public Method Method { get; set; }

        public static CSeq Parse(string text)
        {
            var parts = text.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return new CSeq { Number = int.Parse(parts[0], CultureInfo.InvariantCulture), Method = new Method(parts[1]) };
        }

        public override string ToString() { return Number + " " + Method; }
    }

    public class RequestLine
    {
        public Method Method { get; set; }
        public AddrSpec Uri { get; set; }
        public override string ToString() { return Method + " " + Uri + " SIP/2.0"; }
    }

    /// <summary>A SIP request or response: start line, headers in order, body.</summary>
    public abstract class SIPMessage
    {
        static readonly Dictionary<string, string> CompactForms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "v", "Via" }, { "f", "From" }, { "t", "To" }, { "m", "Contact" }, { "i", "Call-ID" },
            { "l", "Content-Length" }, { "c", "Content-Type" }, { "k", "Supported" }, { "s", "Subject" }
        };

        public List<KeyValuePair<string, string>> Headers { get; private set; }
        public string Body { get; set; }
        public SDPMessage SDP { get; set; }
        public TransportInfo TransportInfo { get; set; }

        protected SIPMessage() { Headers = new List<KeyValuePair<string, string>>(); Body = ""; }

        public static string NormalizeHeaderName(string name)
        {
            string full;
            return CompactForms.TryGetValue(name, out full) ? full : name;
        }

        public IEnumerable<string> GetHeaderValues(string name)
        {
            return Headers.Where(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value);
        }

        public string GetHeaderValue(string name) { return GetHeaderValues(name).FirstOrDefault(); }

        public void AddHeader(string name, string value) { Headers.Add(new KeyValuePair<string, string>(name, value)); }

        public void RemoveHeader(string name) { Headers.RemoveAll(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)); }

        public void SetHeader(string name, string value)
        {
            int i = Headers.FindIndex(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
            RemoveHeader(name);
            var kv = new KeyValuePair<string, string>(name, value);
            if (i < 0 || i > Headers.Count) Headers.Add(kv); else Headers.Insert(i, kv);
        }

        public T GetHeader<T>() where T : class
        {
            if (typeof(T) == typeof(Contact)) return GetHeaderValue("Contact") == null ? null : Contact.Parse(GetHeaderValues("Contact")) as T;
            if (typeof(T) == typeof(Via)) return GetFirstVia() as T;
            if (typeof(T) == typeof(CSeq)) return CSeq as T;
            throw new NotSupportedException(typeof(T).Name);
        }

        public List<Via> GetVias()
        {
            return GetHeaderValues("Via").SelectMany(SplitList).Select(Via.Parse).ToList();
        }

        public Via GetFirstVia() { return GetVias().FirstOrDefault(); }

        public NameAddr From { get { var v = GetHeaderValue("From"); return v == null ? null : NameAddr.Parse(v); } }
        public NameAddr To { get { var v = GetHeaderValue("To"); return v == null ? null : NameAddr.Parse(v); } }
        public string CallID { get { return GetHeaderValue("Call-ID"); } }
        public CSeq CSeq { get { var v = GetHeaderValue("CSeq"); return v == null ? null : CSeq.Parse(v); } }

        public int Expires
        {
            get { int e; return int.TryParse(GetHeaderValue("Expires"), out e) ? e : -1; }
        }

        protected abstract string StartLine { get; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(StartLine).Append("\r\n");
            string body = Body ?? "";
            if (SDP != null && body.Length == 0) body = SDP.ToString();
            foreach (var h in Headers)
            {
                if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            }
            sb.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(body)).Append("\r\n\r\n").Append(body);
            return sb.ToString();
        }

        /// <summary>host, host:port, [v6], [v6]:port -> (host without brackets, port or 0).</summary>
        public static Tuple<string, int> SplitHostPort(string text)
        {
            text = text.Trim();
            if (text.StartsWith("["))
            {
                int end = text.IndexOf(']');
                string host = text.Substring(1, end - 1);
                int port = 0;
                if (end + 1 < text.Length && text[end + 1] == ':') int.TryParse(text.Substring(end + 2), out port);
                return Tuple.Create(host, port);
            }
            int colon = text.IndexOf(':');
            if (colon >= 0 && text.IndexOf(':', colon + 1) < 0)
            {
                int port;
                int.TryParse(text.Substring(colon + 1), out port);
                return Tuple.Create(text.Substring(0, colon), port);
            }
            return Tuple.Create(text, 0);
        }

        /// <summary>Splits a comma list, leaving commas inside quotes and angle brackets.</summary>
        public static IEnumerable<string> SplitList(string value)
        {
            var sb = new StringBuilder();
            bool quoted = false; int angle = 0;
            foreach (char ch in value)
            {
                if (ch == '"') quoted = !quoted;
                else if (!quoted && ch == '<') angle++;
                else if (!quoted && ch == '>') angle--;
                if (ch == ',' && !quoted && angle == 0) { yield return sb.ToString().Trim(); sb.Clear(); continue; }
                sb.Append(ch);
            }
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
        }
    }

    public class Request : SIPMessage
    {
        public RequestLine RequestLine { get; set; }

        public Request() { }

        public Request(MethodType method, AddrSpec uri) { RequestLine = new RequestLine { Method = new Method(method), Uri = uri }; }

        protected override string StartLine { get { return RequestLine.ToString(); } }

        /// <summary>The username of the request's digest credentials, null without them.</summary>
        public string GetUserNameFromAuthHeader()
        {
            var info = RequestAuthenticationInfo.FromRequest(this);
            return info == null ? null : info.AuthName;
        }
    }

    public class Response : SIPMessage
    {
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }

        protected override string StartLine { get { return "SIP/2.0 " + StatusCode + " " + ReasonPhrase; } }

        /// <summary>A response to the request (RFC 3261 8.2.6): Via, From, To, Call-ID and CSeq copied; a To tag added.</summary>
        public static Response CreateFor(Request request, int statusCode, string reason, string toTag = null)
        {
            var r = new Response { StatusCode = statusCode, ReasonPhrase = reason, TransportInfo = request.TransportInfo };
            foreach (var h in request.Headers)
            {
                if (h.Key == "Via" || h.Key == "From" || h.Key == "Call-ID" || h.Key == "CSeq" || h.Key == "Record-Route")
                    r.AddHeader(h.Key, h.Value);
                else if (h.Key == "To")
                {
                    var to = NameAddr.Parse(h.Value);
                    if (to.Tag == null && toTag != null && statusCode > 100) to.Tag = toTag;
                    r.AddHeader("To", to.ToString());
                }
            }
            return r;
        }
    }

    public interface ISIPParser
    {
        SIPMessage Parse(string text);
    }

    /// <summary>Reads a SIP message from text (RFC 3261 7): start line, folded headers, body after the empty line.</summary>
    public class SIP3261Parser : ISIPParser
    {
        public SIPMessage Parse(string text)
        {
            text = text.Replace("\r\n", "\n");
            int bodyStart = text.IndexOf("\n\n", StringComparison.Ordinal);
            string head = bodyStart < 0 ? text : text.Substring(0, bodyStart);
            string body = bodyStart < 0 ? "" : text.Substring(bodyStart + 2);
            var lines = new List<string>();
            foreach (var line in head.Split('\n'))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 0) lines[lines.Count - 1] += " " + line.Trim();
                else if (line.Length > 0) lines.Add(line.TrimEnd('\r'));
            }
            if (lines.Count == 0) throw new FormatException("Empty SIP message");
            SIPMessage msg;
            string[] start = lines[0].Split(new[] { ' ' }, 3);
            if (start[0].StartsWith("SIP/", StringComparison.OrdinalIgnoreCase))
            {
                msg = new Response { StatusCode = int.Parse(start[1], CultureInfo.InvariantCulture), ReasonPhrase = start.Length > 2 ? start[2] : "" };
            }
            else
            {
                if (start.Length < 3 || !start[2].StartsWith("SIP/", StringComparison.OrdinalIgnoreCase))
                    throw new FormatException("Invalid request line: " + lines[0]);
                msg = new Request { RequestLine = new RequestLine { Method = new Method(start[0]), Uri = AddrSpec.Parse(start[1]) } };
            }
            for (int i = 1; i < lines.Count; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0) throw new FormatException("Invalid header line: " + lines[i]);
                msg.AddHeader(SIPMessage.NormalizeHeaderName(lines[i].Substring(0, colon).Trim()), lines[i].Substring(colon + 1).Trim());
            }
            int length;
            if (int.TryParse(msg.GetHeaderValue("Content-Length"), out length))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.Replace("\n", "\r\n"));
                if (bytes.Length > length) body = Encoding.UTF8.GetString(bytes, 0, length);
                else body = body.Replace("\n", "\r\n");
            }
            else body = body.Replace("\n", "\r\n");
            msg.Body = body;
            return msg;
        }
    }
}
