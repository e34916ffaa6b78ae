/*
 * Accepts a value whose text ends with one of the extensions given at construction, e.g.
 * "photo.png" against ".png".
 */
namespace Ozeki
{
    public class OzValidator_Extension : OzValidator_PossibleValues
    {
        /// <summary>
        /// Each argument must be a string, because ToList enumerates the cast here and any other
        /// type throws during construction.
        /// </summary>
        public OzValidator_Extension(params object[] extensions) : base(extensions.ToList().Cast<string>().ToList())
        {
        }

        public override string LongDescription => "Not support format or file not selected or not uploaded";
        public override string ShortDescription => "Format problem or empty or not uploaded";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param,
            out string errorMessage)
        {
            errorMessage = "";
            string value = param.ToString();
            foreach (string extension in PossibleValues)
            {
                // EndsWith is case-sensitive here, so "photo.PNG" does not match ".png".
                if (value.EndsWith(extension))
                    return true;
            }

            return false;
        }
    }
}
