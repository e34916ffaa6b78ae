/*
 * Two validators for card payment input. The card-number check accepts a number only when
 * OzCreditCardValidation.FindType recognizes a type other than Unknown or Other. The security-code
 * check requires exactly three characters that int.TryParse accepts. Both return false with an
 * error message on failure and true with a null message on success. param must not be null, since
 * both call ToString on it.
 */
namespace Ozeki
{
    class OzValidator_CreditCardNumber : OzValidator
    {
        public override string LongDescription
        {
            get
            {
                return "Card number is not correct.";
            }
        }

        public override string ShortDescription
        {
            get
            {
                return "Card number is not correct.";
            }
        }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            OzEnum_CreditCardType ct = OzCreditCardValidation.FindType(param.ToString());
            if ((ct == OzEnum_CreditCardType.Unknown) || (ct == OzEnum_CreditCardType.Other))
            {
                errorMessage = "Card number is not correct.";
                return false;
            }
            errorMessage = null;
            return true;
        }
    }

    class OzValidator_CreditCardSecurityCode : OzValidator
    {
        public override string LongDescription
        {
            get
            {
                return "The security code must be a 3-digit number.";
            }

        }

        public override string ShortDescription
        {
            get
            {
                return "Security code is not correct.";
            }
        }
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            string securitycode = param.ToString();
            // Length is checked before parsing: "123" passes, "1234" fails here, and "12a" has
            // three characters but fails in TryParse.
            if (securitycode.Length!=3)
            {
                errorMessage = "The security code must be a 3-digit number.";
                return false;
            }
            int code;
            if (!int.TryParse(securitycode, out code))
            {
                errorMessage = "The security code must be a 3-digit number.";
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}
