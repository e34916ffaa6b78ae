/*
 * Accepts non-empty text that invariant lower-casing leaves unchanged, so digits and symbols pass:
 * "abc1" passes, while "aBc" and the empty string fail.
 */
namespace Ozeki
{
    public class OzValidator_LowerCase : OzValidator
    {
        public override string LongDescription => "The text cannot contain any upper case letters.";
        public override string ShortDescription => "Invalid letters";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            string value = param.ToString();
            if (string.IsNullOrEmpty(value))
                return false;

            return value == value.ToLowerInvariant();
        }
    }
}
