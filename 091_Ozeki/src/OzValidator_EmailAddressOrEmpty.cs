/*
 * Email validator that passes an empty value outright and hands anything else to the base email
 * check.
 */
namespace Ozeki
{
    public class OzValidator_EmailAddressOrEmpty : OzValidator_EmailAddress
    {
        protected override bool Validation(OzHttpRequestParams request, object sender, object param,
            out string errorMessage)
        {
            errorMessage = "";
            if (param.ToString() == string.Empty)
                return true;
            return base.Validation(request, sender, param, out errorMessage);
        }

        /// <summary>
        /// Builds a fresh validator on each call so callers can test a string without keeping an
        /// instance; the message comes from the base check.
        /// </summary>
        public static bool IsValid(OzHttpRequestParams request, object sender, string item, out string errorMessage)
        {
            return new OzValidator_EmailAddressOrEmpty().Validation(request, sender, item, out errorMessage);
        }
    }
}
