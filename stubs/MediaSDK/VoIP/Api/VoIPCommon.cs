// Stand-in for the absent VoIP SDK: small helpers the SIP account and routing code name
// (address splitting and resolving, SIP exceptions, dial info, redirections, INVITE answers).
using System;
using System.Linq;
using System.Net;

namespace Ozeki.Common
{
    public class OzTuple<T1, T2>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }

        public OzTuple(T1 item1, T2 item2) { Item1 = item1; Item2 = item2; }
    }

    public static class IPHelper
    {
        /// <summary>host, host:port, [v6]:port -> (host, port or defaultPort).</summary>
        public static OzTuple<string, int> SplitAddress(string address, int defaultPort)
        {
            var hp = Ozeki.VoIP.SIPMessage.SplitHostPort(address ?? "");
            return new OzTuple<string, int>(hp.Item1, hp.Item2 == 0 ? defaultPort : hp.Item2);
        }
    }

    public static class IPEndPointResolver
    {
        /// <summary>The address (resolved by DNS when it is a name) and port; null when it cannot be resolved.</summary>
        public static IPEndPoint CreateIPEndPoint(string address, int port)
        {
            IPAddress ip;
            if (IPAddress.TryParse(address, out ip)) return new IPEndPoint(ip, port);
            try
            {
                var found = Dns.GetHostAddresses(address).FirstOrDefault();
                return found == null ? null : new IPEndPoint(found, port);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return null;
            }
        }
    }
}

namespace Ozeki.VoIP
{
    public static class ExDialInfo
    {
        public static DialInfo Create(string dialed, string callerDisplay, string callerID, SIPAddress sipDialed, SIPAddress sipCallerID)
        {
            return new DialInfo(dialed, callerID, callerDisplay) { SIPDialed = sipDialed, SIPCallerID = sipCallerID };
        }
    }

    public class RedirectionInfo
    {
        public RedirectionType Type { get; private set; }
        public SIPAddress Target { get; private set; }
        public string TargetString { get; private set; }

        public RedirectionInfo(RedirectionType type, SIPAddress target) { Type = type; Target = target; TargetString = target == null ? null : target.ToString(); }

        public RedirectionInfo(RedirectionType type, string target) { Type = type; TargetString = target; }
    }

    /// <summary>The final answer to an INVITE the routing gives (status and reason).</summary>
    public class InviteResponseArgs : EventArgs
    {
        public int StatusCode { get; private set; }
        public string ReasonPhrase { get; set; }

        public InviteResponseArgs(int statusCode) { StatusCode = statusCode; }
    }
}
