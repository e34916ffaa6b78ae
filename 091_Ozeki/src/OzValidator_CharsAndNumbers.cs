/*
 * Accepts an identifier-like value: a letter or digit first, then letters, digits or underscores.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzValidator_CharsAndNumbers : OzValidator
    {
        public override string LongDescription => "Please use letters and numbers only (a-z, A-Z, 0-9).";

        public override string ShortDescription => "Letters and numbers only.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param,
            out string errorMessage)
        {
            errorMessage = "";
            // So "a_1" passes, while "_a" and the empty string fail.
            Match match = Regex.Match(param.ToString(), "^[0-9a-zA-Z][0-9a-zA-Z_]*$");
            return match.Success;
        }
    }
}
