/*
 * Checks a value as an email address by letting System.Net.Mail.MailAddress parse it, and counts
 * empty input as valid.
 */
namespace Ozeki
{
    public class OzValidator_EmailAddress : OzValidator
    {
        public override string LongDescription => "Please give a valid email. Example: info@company.example";
        public override string ShortDescription => "Bad email format.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            // param must not be null, because ToString is called outside the try.
            return IsValidEmailAddress(param.ToString());
        }

        public static bool IsValidEmailAddress(string email)
        {
            try
            {
                // Null or empty returns true, so this check alone never demands a value; any parse
                // exception returns false.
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
