/*
 * Accepts any text that int.TryParse cannot read as an integer: "42" and " -7 " fail, while "4.2",
 * "abc" and the empty string pass.
 */
namespace Ozeki
{
    public class OzValidator_Text : OzValidator
    {
        public override string LongDescription { get { return "Please do not give numeric value."; } }
        public override string ShortDescription { get { return "Bad text value"; } }
        
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string value = param.ToString();

            int validNumber = 0;
            return !int.TryParse(value, out validNumber);
        }

        public OzValidator_Text() { }
    }
}
