/*
 * Checks phone editor input against a character pattern and can accept empty input.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzValidator_PhoneNumberEditor : OzValidator
    {
        /// <summary>
        /// Set by the constructor; the parameterless overload passes true.
        /// </summary>
        private bool _emptyIsValid;

        public OzValidator_PhoneNumberEditor() : this(true)
        {

        }

        public OzValidator_PhoneNumberEditor(bool emptyIsValid)
        {
            _emptyIsValid = emptyIsValid;
        }

        public override string LongDescription
        {
            get
            {
                return "Only numbers and +,./-() symbols may be included.";
            }
        }

        public override string ShortDescription
        {
            get
            {
                return "Invalid phone number.";
            }
        }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            // A null param is treated as an empty value.
            var phone = param == null ? "" : param.ToString();

            // With _emptyIsValid false, empty input falls through to the pattern, which needs at
            // least one character and so fails.
            if (string.IsNullOrEmpty(phone) && _emptyIsValid)
            {
                return true;
            }

            // Allows an optional leading plus, then one or more digits, plus signs, hyphens,
            // spaces, commas, slashes, dots or parentheses: "+36 (20) 555-6666" passes, "12a"
            // fails.
            return Regex.IsMatch(phone, @"^[+]{0,1}[0-9-+ ,/.()]+$");
        }
    }
}
