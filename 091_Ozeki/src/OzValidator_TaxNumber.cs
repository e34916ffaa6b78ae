/*
 * Checks a tax number: empty input passes unless the validator is mandatory; otherwise a domestic
 * number needs 8 to 20 digit characters, while an EU number needs 8 to 20 characters of any kind.
 */
using System;

namespace Ozeki
{
    public class OzValidator_TaxNumber : OzValidator
    {
        private const int minDigits = 8;
        private const int maxDigits = 20;
        private bool _euTaxNumber;
        private bool _mandatory;

        public OzValidator_TaxNumber()
            : this(false, false)
        {
        }

        public OzValidator_TaxNumber(bool euTaxNumber)
            : this(euTaxNumber, false)
        {
        }

        public OzValidator_TaxNumber(bool euTaxNumber, bool mandatory)
        {
            _euTaxNumber = euTaxNumber;
            _mandatory = mandatory;
        }

        public override string ShortDescription { get { return "Invalid tax number."; } }
        public override string LongDescription { get { return "The number of digits must be between " + minDigits + " and " + maxDigits + "."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            string value = param.ToString();

            if (String.IsNullOrEmpty(value))
            {
                // With the parameterless constructor, which sets mandatory to false, "" is
                // accepted.
                return !_mandatory;
            }

            if (!_euTaxNumber)
            {
                // A length under 8 cannot hold 8 digits, so it fails before counting.
                if (value.Length < minDigits)
                {
                    return false;
                }

                int numOfDigits = 0;

                // Non-digit characters are allowed and skipped: "1234-5678" has 8 digits and
                // passes, and the text may exceed 20 characters if it holds at most 20 digits.
                for (int i = 0; i < value.Length; i++)
                {
                    if (char.IsDigit(value[i]))
                    {
                        numOfDigits++;
                    }
                }

                if (numOfDigits < minDigits || numOfDigits > maxDigits)
                {
                    return false;
                }

                return true;
            }

            // The EU rule counts characters, not digits: "HU12345678" is 10 long and passes.
            if (value.Length < minDigits || value.Length > maxDigits)
            {
                return false;
            }

            return true;
        }

    }
}
