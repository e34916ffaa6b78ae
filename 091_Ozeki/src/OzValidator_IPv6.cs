/*
 * Accepts any text that IPAddress.TryParse reads as an IPv6 address, and also empty or null input.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzValidator_IPv6 : OzValidator
    {
        public override string LongDescription => "Please enter a valid IPv6 address like: \"2001:db8::1\".";
        public override string ShortDescription => "Invalid IPv6 address.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            var value = param?.ToString();
            return string.IsNullOrEmpty(value) || IsValidIpv6(value);
        }

        public static bool IsValidIpv6(string value)
        {
            return IPAddress.TryParse(value, out var ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetworkV6;
        }
    }
}
