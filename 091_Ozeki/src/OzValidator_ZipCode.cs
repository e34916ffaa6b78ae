/*
 * Accepts a zip code of 4 to 10 characters of any kind: "1234" and "AB1 2CD" pass, while "123",
 * "12345678901" and empty text fail. No digit or format check is made.
 */
namespace Ozeki
{
    public class OzValidator_ZipCode : OzValidator
    {
        private const int minDigits = 4;
        private const int maxDigits = 10;

        public override string ShortDescription { get { return "Invalid zip code."; } }
        public override string LongDescription { get { return "Zip code must be between " + minDigits + " and " + maxDigits + " characters long."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            string value = param.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Both limits are inclusive, so a length of exactly 4 or 10 passes.
            if (value.Length < minDigits || value.Length > maxDigits)
            {
                return false;
            }

            return true;
        }

        public OzValidator_ZipCode() { }
    }
}
