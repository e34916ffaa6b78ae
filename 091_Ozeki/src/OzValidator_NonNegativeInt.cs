/*
 * Accepts integers of zero or more, parsed with the invariant culture.
 */
using System.Globalization;

namespace Ozeki
{
    public class OzValidator_NonNegativeInt : OzValidator
    {
        public override string LongDescription { get { return "Must be non-negative"; } }

        public OzValidator_NonNegativeInt() {}

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            int result;

            // NumberStyles.Any also admits whitespace, signs, thousands separators and
            // parentheses: "1,000" gives 1000 and passes, while "(5)" gives -5 and fails.
            if (int.TryParse(param.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return result >= 0;
            }

            return false;
        }
    }
}
