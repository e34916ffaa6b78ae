using System;
using System.Net.Sockets;
using System.Linq;
using Ozeki.Common;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ozeki.PBX
{
    /// <summary>
    /// Performs validation against an extension phone number or name.
    /// </summary>
    public class OzValidator_ExtensionNameOrPhoneNumber : OzValidator
    {
        /// <summary>
        /// Gets the long description of the validator.
        /// </summary>
        /// <value>The long description of the validator.</value>
        public override string LongDescription
        {
            get { return "Phone number must be an valid number or a name consisting of latin characters"; }
        }

        /// <summary>
        /// Gets the short description of the validator.
        /// </summary>
        /// <value>The short description of the validator.</value>
        public override string ShortDescription
        {
            get { return "Invalid phone number"; }
        }

        /// <summary>
        /// Accepts a non-negative integer in any number style, or any text containing at least one
        /// ASCII letter or digit.
        /// </summary>
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string name = param.ToString();
            int num;
            // NumberStyles.Any admits signs, separators and whitespace, so "1,234" parses as 1234;
            // negative values fall through to the pattern check.
            if (Int32.TryParse(name, NumberStyles.Any, CultureInfo.InvariantCulture, out num)
                && num >= 0)
                return true;
            // The pattern is unanchored, so "-5" or "a b!" also pass because they contain one
            // alphanumeric character.
            if (Regex.Match(name, @"[a-zA-Z0-9]+", RegexOptions.IgnoreCase).Success)
                return true;
            return false;
        }
    }
}
