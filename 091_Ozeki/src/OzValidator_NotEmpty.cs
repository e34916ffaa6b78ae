/*
 * Rejects a value whose text form is null or empty; whitespace-only text such as a single space
 * passes. Validation leaves the error message empty.
 */
namespace Ozeki
{
    public class OzValidator_NotEmpty : OzValidator
    {
        public override string LongDescription { get { return "This value cannot be empty."; } }
        public override string ShortDescription { get { return "Value is empty."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            return !string.IsNullOrEmpty(param.ToString());
        }

        public OzValidator_NotEmpty() { }
    }
}
