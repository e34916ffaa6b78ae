/*
 * Accepts text that parses as a 32-bit int of zero or more: "0" passes, while "-1" and
 * "3000000000" fail.
 */
namespace Ozeki
{
    public class OzValidator_IntNonNegative : OzValidator
    {
        protected override bool Validation(OzHttpRequestParams request, object sender, object param,
            out string errorMessage)
        {
            errorMessage = "";


            if (int.TryParse(param.ToString(), out int i))
                return i >= 0;

            return false;
        }
    }
}
