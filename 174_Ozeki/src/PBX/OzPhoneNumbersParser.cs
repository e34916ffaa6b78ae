/*
 * Turns a comma-separated text of phone numbers and numeric ranges into a flat list of numbers.
 * Spaces and parentheses are removed first, each comma-separated item is either expanded as a
 * range or kept as one number, and an optional flag makes single numbers digits only. Any bad item
 * makes the whole parse return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ozeki.PBX
{
    public class OzPhoneNumbersParser
    {
        private readonly bool _onlyDigits;

        public OzPhoneNumbersParser(bool onlyDigits)
        {
            _onlyDigits = onlyDigits;
        }

        /// <summary>
        /// numbersList is the list filled so far, so on a false result it may still hold the
        /// numbers from items before the bad one.
        /// </summary>
        public bool Parse(string numbersString, out IEnumerable<string> numbersList)
        {
            List<string> list = new List<string>();
            numbersList = list;

            if (string.IsNullOrEmpty(numbersString))
                return false;

            // Removing characters before splitting joins pieces, so "(06) 123" becomes "06123".
            numbersString = numbersString.Replace(" ", "");
            numbersString = numbersString.Replace("(", "");
            numbersString = numbersString.Replace(")", "");

            string[] numbers = numbersString.Split(',');

            foreach (string number in numbers)
            {
                // Empty items, as from "1,,2" or a trailing comma, are skipped.
                if (string.IsNullOrEmpty(number))
                    continue;

                if (number.Contains("-"))
                {
                    // A second hyphen, as in "1-2-3", makes the whole input invalid.
                    if (number.IndexOf("-", StringComparison.Ordinal) != number.LastIndexOf("-", StringComparison.Ordinal))
                        return false;

                    string[] numberRange = number.Split('-');
                    if (numberRange.Length != 2)
                        return false;

                    long start;
                    long end;

                    try
                    {
                        // long.Parse fails for an empty side, as in "5-", or non-numeric text, and
                        // the catch turns that into false; the digits-only flag is not applied to
                        // ranges.
                        start = long.Parse(numberRange[0]);
                        end = long.Parse(numberRange[1]);
                    }
                    catch
                    {
                        return false;
                    }

                    if (start > end)
                        return false;

                    // do-while adds at least start; "100-103" adds "100", "101", "102" and "103",
                    // and "7-7" adds just "7". Leading zeros are lost, so "05-06" gives "5" and
                    // "6".
                    long currentNumber = start;
                    do
                    {
                        list.Add(currentNumber.ToString(CultureInfo.InvariantCulture));
                        currentNumber++;
                    } while(currentNumber <= end);
                }
                else
                {
                    if (string.IsNullOrEmpty(number))
                        return false;

                    if (_onlyDigits && !IsDigitsOnly(number))
                        return false;

                    // Single numbers keep their text as given, leading zeros included.
                    list.Add(number);
                }
            }

            return true;
        }

        /// <summary>
        /// Only ASCII digits 0 to 9 count; an empty string passes.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
    }
}
