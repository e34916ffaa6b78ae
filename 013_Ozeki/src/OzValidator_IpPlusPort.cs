/*
 * Checks that a form value is a host name or IP address with an optional port from 1 to 65535,
 * reporting ShortDescription when it is not.
 */
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Accepts a server address with an optional port: an IP address or host name, then
    /// ":port" (1-65535), e.g. "192.168.0.1:389" or "localhost:389".
    /// </summary>
    public class OzValidator_IpPlusPort : OzValidator
    {
        public override string LongDescription => "Please give a valid address and port like: \"192.168.0.1:389\".";
        public override string ShortDescription => "Not a valid address and port";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string text = param?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                string host = text;
                bool portOk = true;
                int colon = text.LastIndexOf(':');
                // A port is split off only when there is exactly one colon, so an IPv6 address
                // such as "::1" stays whole as the host and is parsed as an address.
                if (colon > 0 && text.IndexOf(':') == colon)
                {
                    host = text.Substring(0, colon);
                    portOk = int.TryParse(text.Substring(colon + 1), out int port) && port > 0 && port <= 65535;
                }
                // Empty or whitespace-only input also fails, and "server:0" or "server:x" fails on
                // the port.
                if (portOk && (IPAddress.TryParse(host, out _) || Uri.CheckHostName(host) == UriHostNameType.Dns))
                    return true;
            }
            errorMessage = ShortDescription;
            return false;
        }
    }
}
