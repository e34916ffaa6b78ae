/*
 * Validator that rejects a value whose text is exactly "Please select".
 */
namespace Ozeki
{
    public class OzValidator_LanguageList : OzValidator
    {
        public override string LongDescription => "Please select a country.";
        public override string ShortDescription => "";
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            // The comparison is ordinal and case-sensitive, so any other value, including an empty
            // string, passes.
            return !param.ToString().Equals("Please select");
        }
    }
}
