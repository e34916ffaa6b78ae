/*
 * Accepts a value whose text form CyneTraStrings.TryToDoubleInvariant reports as parsed and whose
 * result is at least zero: a parsed 0 passes, a parsed -1 fails, and unparsable text fails.
 */
namespace Ozeki
{
    public class OzValidator_NonNegativeDouble : OzValidator
    {
        public override string LongDescription { get { return "Must be non-negative"; } }

        public OzValidator_NonNegativeDouble() {}

        protected override bool Validation(OzHttpRequestParams request, object? sender, object? param, out string? errorMessage)
        {
            errorMessage = "";

            if (CyneTraStrings.TryToDoubleInvariant(param.ToString(), out double result))
            {
                return result >= 0;
            }

            return false;
        }
    }
}
