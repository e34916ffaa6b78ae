/*
 * Accepts an int from 1 to 10 inclusive: "1" and "10" pass, while "0", "11" and non-numeric text
 * fail.
 */
namespace Ozeki
{
    public class OzValidator_MaxDelivering : OzValidator
    {
        public override string LongDescription => "Please give delivering count between 1 and 10.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string v = param.ToString();
            // TryParse overwrites this initial zero whether or not parsing succeeds.
            int p = 0;
            if (int.TryParse(v, out p) && p > 0 && p <= 10)
                return true;
            return false;
        }
    }
}
