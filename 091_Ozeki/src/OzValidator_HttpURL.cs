/*
 * Accepts absolute URIs whose scheme is http, https or either one, as SchemeType selects.
 */
namespace Ozeki
{
    public class OzValidator_HttpURL : OzValidator
    {
        /// <summary>
        /// A call with no arguments binds to this constructor rather than to the optional-parameter
        /// one; both end up with Both.
        /// </summary>
        public OzValidator_HttpURL() : this(UriSchemeType.Both) { }
        public OzValidator_HttpURL(UriSchemeType type = UriSchemeType.Both)
        {
            SchemeType = type;
        }

        public override string LongDescription => "Please give a valid HTTP URL.";
        public override string ShortDescription => "Bad URL format.";

        /// <summary>
        /// Read on every Validation call, so changing it after construction changes later results.
        /// </summary>
        public UriSchemeType SchemeType { get; set; }
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            Uri? uriResult;
            string input = param.ToString();

            switch (SchemeType)
            {
                case UriSchemeType.Both:
                    return Uri.TryCreate(input, UriKind.Absolute, out uriResult)
                            && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                case UriSchemeType.Http:
                    return Uri.TryCreate(input, UriKind.Absolute, out uriResult) && uriResult.Scheme == Uri.UriSchemeHttp;
                case UriSchemeType.Https:
                    return Uri.TryCreate(input, UriKind.Absolute, out uriResult) && uriResult.Scheme == Uri.UriSchemeHttps;
                // Any other SchemeType value rejects every input.
                default:
                    return false;
            }
        }
    }
}
