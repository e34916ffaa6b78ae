/*
 * Accepts text that System.Version.TryParse reads, which needs two to four numeric parts: "1.0"
 * and "1.0.0" pass, "1" and "v1.0" fail, and null fails before ToString is called.
 */
using System;

namespace Ozeki
{
    public class OzValidator_Version : OzValidator
    {
        public override string LongDescription { get { return "Please give a valid version number like: \"1.0.0\"!"; } }
        public override string ShortDescription { get { return "Bad version number"; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object? param, out string errorMessage)
        {
            errorMessage = "";
            if (param == null)
            {
                return false;
            }

            return Version.TryParse(param.ToString(), out _);
        }

        public OzValidator_Version() { }
    }
}
