/*
 * Accepts a decimal port number from 0 to 65535; the static IsValidPort holds the whole check.
 */
using System;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzValidator_Port : OzValidator
    {
        public override string LongDescription { get { return "Please give a possible port number between 0 and 65536"; } }
        public override string ShortDescription { get { return "Please give a valid port number."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            return IsValidPort(param.ToString());
        }

        public static bool IsValidPort(string value)
        {
            // Null or empty text fails at once.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Only ASCII digits pass, so "-1", " 80" and "+80" are rejected before parsing.
            Regex RExp = new Regex(@"^[0-9]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            if (RExp.IsMatch(value))
            {
                try
                {
                    int port = 0;
                    // Digit strings too large for int, such as "99999999999", make TryParse return
                    // false and fall through to the final false.
                    if (int.TryParse(value, out port))
                    {
                        // "0" and "65535" pass, while "65536" fails.
                        return 0 <= port && port < 65536;
                    }
                }
                catch (OverflowException)
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        public OzValidator_Port() { }
    }
}
