/*
 * Accepts text that parses as a single unsigned byte written in hexadecimal.
 */
using System.Globalization;

namespace Ozeki
{
    public class OzValidator_Byte : OzValidator
    {
        public override string LongDescription => "Please give a possible value between 00 and FF";
        public override string ShortDescription => "Please give a valid hex string.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            byte result;
            // Leading zeros do not count, so "0FF" gives 255 and passes, while "1FF" overflows a
            // byte and fails.
            return byte.TryParse(param.ToString(), NumberStyles.HexNumber, null, out result);
        }
    }
}
