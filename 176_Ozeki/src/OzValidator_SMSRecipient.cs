using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// An OzValidator object that validates SMS recipients. Takes SMSc addresses into account.
    /// </summary>
    public class OzValidator_SMSRecipient : OzValidator
    {
        /// <summary>
        /// Overridden long description for the validator
        /// </summary>
        public override string LongDescription
        {
            get
            {
                return "Please give a valid phone number.";
            }
        }

        /// <summary>
        /// Overriden short description for the validator
        /// </summary>
        public override string ShortDescription
        {
            get
            {
                return "Not valid phone number format.";
            }
        }

        /// <summary>
        /// Does the validation. Returns true if it is a correct recipient.
        /// </summary>
        /// <param name="request">Not used</param>
        /// <param name="sender">Not used</param>
        /// <param name="param">The string to validate</param>
        /// <param name="errorMessage">Resultant error message</param>
        /// <returns>Returns wether the param string is a correct recipient</returns>
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            // Accepts digits and whitespace with an optional leading plus, several numbers
            // separated by semicolons, and an optional trailing '#'; for example "+36 1 234;5678#"
            // matches, an empty string does not. A null param throws on ToString.
            return System.Text.RegularExpressions.Regex.Match(param.ToString(), @"^\+?[\d\s][\d\s]*(\;\+?[\d\s][\d\s]*)*\#?$").Success;

        }
    }
}
