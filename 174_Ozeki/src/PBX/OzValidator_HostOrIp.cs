/*
 * Checks the address fields of a settings form. Each validator trims the posted value, lets an
 * empty or null value pass and returns its ShortDescription as the error text otherwise. The
 * host-and-port validator splits off the port and then checks the host with the same IsHostOrIp
 * test the plain validator uses.
 */
using System;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Accepts an IP address or a host name, e.g. "192.168.0.1" or "stun.example.com". Empty passes
    /// (the field is optional).
    /// </summary>
    public class OzValidator_HostOrIp : OzValidator
    {
        public override string LongDescription => "Please give an IP address or a host name like: \"192.168.0.1\".";
        public override string ShortDescription => "Not a valid IP address or host name";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string text = param?.ToString()?.Trim();
            if (string.IsNullOrEmpty(text) || IsHostOrIp(text))
                return true;
            errorMessage = ShortDescription;
            return false;
        }

        public static bool IsHostOrIp(string host)
        {
            // Uri.CheckHostName gives Dns for names such as "stun.example.com".
            return IPAddress.TryParse(host, out _) || Uri.CheckHostName(host) == UriHostNameType.Dns;
        }
    }

    /// <summary>
    /// Accepts an IP address or a host name with an optional ":port" (1-65535), e.g. "stun.example.com:3478".
    /// Empty passes (the field is optional).
    /// </summary>
    public class OzValidator_HostOrIpPlusPort : OzValidator
    {
        public override string LongDescription => "Please give an address with an optional port like: \"192.168.0.1:3478\".";
        public override string ShortDescription => "Not a valid address and port";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string text = param?.ToString()?.Trim();
            if (string.IsNullOrEmpty(text))
                return true;
            string host = text;
            bool portOk = true;
            // The text is split only at a single colon that is not the first character.
            // "stun.example.com:3478" gives host "stun.example.com" and port 3478. A text with two
            // or more colons, such as "::1", is checked whole as a host with no port. For "host:"
            // the empty port fails to parse, so the value is rejected.
            int colon = text.LastIndexOf(':');
            if (colon > 0 && text.IndexOf(':') == colon)
            {
                host = text.Substring(0, colon);
                portOk = int.TryParse(text.Substring(colon + 1), out int port) && port > 0 && port <= 65535;
            }
            if (portOk && OzValidator_HostOrIp.IsHostOrIp(host))
                return true;
            errorMessage = ShortDescription;
            return false;
        }
    }
}
