/*
 * Normalizes the number and rejects input that has non-digits or fails the Luhn check. It then
 * returns the first table entry whose pattern matches, so the order of the table is part of the
 * result.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// Tells the type of a card number from its leading digits and length; a number that fails
    /// the Luhn checksum, or matches no type, is Unknown.
    /// </summary>
    public static class OzCreditCardValidation
    {
        /// <summary>
        /// Order matters where patterns overlap: 6011 followed by 12 digits matches Discover before
        /// the broader 6-prefix Maestro pattern can match, and numbers starting with 62 reach
        /// UnionPay first.
        /// </summary>
        private static readonly (OzEnum_CreditCardType Type, Regex Pattern)[] _patterns =
        {
            (OzEnum_CreditCardType.AmericanExpress, new Regex("^3[47][0-9]{13}$")),
            (OzEnum_CreditCardType.DinersClub, new Regex("^3(?:0[0-5]|[68][0-9])[0-9]{11}$")),
            (OzEnum_CreditCardType.JCB, new Regex("^(?:2131|1800|35[0-9]{3})[0-9]{11}$")),
            (OzEnum_CreditCardType.Discover, new Regex("^6(?:011|5[0-9]{2})[0-9]{12}$")),
            (OzEnum_CreditCardType.UnionPay, new Regex("^62[0-9]{14,17}$")),
            (OzEnum_CreditCardType.Maestro, new Regex("^(?:5[06789]|6)[0-9]{11,18}$")),
            (OzEnum_CreditCardType.MasterCard, new Regex("^(?:5[1-5][0-9]{2}|222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720)[0-9]{12}$")),
            (OzEnum_CreditCardType.Visa, new Regex("^4[0-9]{12}(?:[0-9]{3})?$")),
        };

        public static OzEnum_CreditCardType FindType(string cardNumber)
        {
            // Null becomes empty, and spaces and dashes are dropped, so 4242-4242 is checked as
            // 42424242; empty input then returns Unknown.
            string digits = new string((cardNumber ?? "").Where(c => c != ' ' && c != '-').ToArray());
            if (digits.Length == 0 || !digits.All(char.IsDigit) || !luhn(digits))
            {
                return OzEnum_CreditCardType.Unknown;
            }
            foreach (var p in _patterns)
            {
                if (p.Pattern.IsMatch(digits)) return p.Type;
            }
            return OzEnum_CreditCardType.Unknown;
        }

        private static bool luhn(string digits)
        {
            int sum = 0;
            bool dbl = false;
            // Walks from the rightmost digit, doubling every second digit and subtracting 9 when
            // the product exceeds 9. For 4242 the sum is 2+8+2+8=20, which is divisible by 10, so
            // the check passes.
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int d = digits[i] - '0';
                if (dbl) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
                dbl = !dbl;
            }
            return sum % 10 == 0;
        }
    }
}
