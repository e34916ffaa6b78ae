/*
 * Accepts a dotted four-part IPv4 address, or an empty or null value.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzValidator_IPv4 : OzValidator
    {
        public override string LongDescription => "Please enter a valid IPv4 address like: \"192.168.1.1\".";
        public override string ShortDescription => "Invalid IPv4 address.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            var value = param?.ToString();
            return string.IsNullOrEmpty(value) || IsValidIpv4(value);
        }

        public static bool IsValidIpv4(string value)
        {
            // The four-part count is needed because IPAddress.TryParse also accepts short forms
            // such as "10.1"; that input splits into two parts and fails.
            return value.Split('.').Length == 4 && IPAddress.TryParse(value, out var ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
