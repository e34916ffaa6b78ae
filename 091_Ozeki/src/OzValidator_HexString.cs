/*
 * Accepts text that fits a 32-bit int in hexadecimal: "FFFFFFFF" passes, "1FFFFFFFF" overflows and
 * fails, and empty text fails.
 */
using System.Globalization;

namespace Ozeki
{
    public class OzValidator_HexString : OzValidator
    {
        public override string LongDescription => "Please give a hex string";
        public override string ShortDescription => "Bad hex string format";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            if (int.TryParse(param.ToString(), NumberStyles.HexNumber, null, out _))
                return true;

            return false;
        }
    }
}
