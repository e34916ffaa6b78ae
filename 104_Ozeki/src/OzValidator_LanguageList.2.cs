/*
 * Accepts any value except one whose string form is exactly "Please select"; the error message is
 * always empty, and LongDescription holds the country prompt.
 */
using System;
using Ozeki;

namespace Ozeki
{
    public class OzValidator_LanguageList : OzValidator
    {
        public override string LongDescription
		{
			get
			{
				return "Please select a country.";
			}
		}

		public override string ShortDescription
		{
			get
			{
				return "";
			}
		}

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
		{
			errorMessage = "";
			return !param.ToString().Equals("Please select");
		}

    }
}
