/*
 * Accepts a value whose text has at most Length characters, with Length fixed at construction.
 */
namespace Ozeki
{
    public class OzValidator_MaxStringLength : OzValidator
    {
        public int Length { get; private set; }
        public OzValidator_MaxStringLength(int length) 
        {
            this.Length = length;
        }


        public override string LongDescription => "The value max length must " + this.Length;
        public override string ShortDescription => "Max " + this.Length;

        protected override bool Validation(OzHttpRequestParams request, object sender, object param,
            out string errorMessage)
        {
            errorMessage = "";
            // Length counts UTF-16 code units and the bound is inclusive: with Length 3, "abc"
            // passes and "abcd" fails.
            return (param.ToString().Length <= Length);
        }
    }
}
