/*
 * Accepts a parseable email address unless it ends with the suffix tested below; empty input
 * passes.
 */
namespace Ozeki
{
    public class OzValidator_EmailAddressNotOzeki : OzValidator
    {
        public override string LongDescription => "Please give a valid email. This should be you private email, not your Ozeki e-mail address. Example: myname@gmail.com";
        public override string ShortDescription => "Not a valid private e-mail.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            string email = param.ToString();

            // The suffix test runs before parsing, so an address ending this way fails even though
            // it would parse; empty text does not end with the suffix and passes below.
            if(email.EndsWith("company.example"))
                return false;

            return IsValidEmailAddress(email);
        }

        /// <summary>
        /// Same logic as OzValidator_EmailAddress.IsValidEmailAddress: empty passes, and a parse
        /// failure returns false.
        /// </summary>
        public static bool IsValidEmailAddress(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email))
                    return true;

                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
