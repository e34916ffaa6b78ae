/*
 * Accepts text only when the whole pattern matches: an optional leading plus, digit groups with
 * dash, dot or space separators, an optional parenthesized group, and a final digit.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzValidator_PhoneNumber : OzValidator
    {
        public override string LongDescription { get { return "Please give valid hex character value."; } }
        public override string ShortDescription { get { return "Not valid phone number format."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param,  out string errorMessage)
        {
            errorMessage = "";
            // The Regex is rebuilt on every call.
            Regex phoneRegex = new Regex(@"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[\d-. ]+\d$");
            return phoneRegex.Match(param.ToString()).Success;
        }

        public OzValidator_PhoneNumber() { }
    }
}
