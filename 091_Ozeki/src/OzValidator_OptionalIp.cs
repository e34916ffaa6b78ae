/*
 * Accepts any text IPAddress can parse, IPv4 or IPv6, or an empty string, so the field may be left
 * blank.
 */
namespace Ozeki
{
    using System.Net;

    public class OzValidator_OptionalIp : OzValidator_Ip
    {
        public override string LongDescription => "Please give a valid IP address like: \"192.168.0.1\"!";
        public override string ShortDescription => "Bad IP format!";
        
        protected override bool Validation(OzHttpRequestParams request,
            object sender, object param, out string errorMessage)
        {
            // No message is set here; the descriptions above supply the text.
            errorMessage = "";
            return IPAddress.TryParse(param.ToString(), out _) || param.Equals(string.Empty);
        }
    }
}
