/*
 * Rejects only values that contain a space character; any other text passes, including empty text.
 */
namespace Ozeki
{
    public class OzValidator_Host : OzValidator
    {
        public override string LongDescription => "Please give a host name without space.";
        public override string ShortDescription => "Bad host format.";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string host = param.ToString();

            // Tabs and other whitespace are not checked, only the space character.
            if(host.Contains(" "))
                return false;

            return true;
        }
    }
}
