/*
 * Checks that the parameter's text parses as an IP address, and returns the short description as
 * the error message on failure.
 */
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Accepts an IPv4 or IPv6 address.
    /// </summary>
    public class OzValidator_Ip : OzValidator
    {
        public override string LongDescription => "Please give a valid IP address like: \"192.168.0.1\".";
        public override string ShortDescription => "Not a valid IP address";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string text = param?.ToString();
            // Null or empty text fails before parsing; any form that IPAddress.TryParse accepts,
            // such as "::1", passes.
            if (!string.IsNullOrEmpty(text) && IPAddress.TryParse(text, out _))
                return true;
            errorMessage = ShortDescription;
            return false;
        }
    }
}
