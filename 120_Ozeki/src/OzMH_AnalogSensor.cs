/*
 * Handles text commands for an analog sensor. If the whole text is "read", "get" or "load" in any
 * case, it requests a reading for the message and reports the message processed. Any other text,
 * including empty text, is left unprocessed.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzMH_AnalogSensor
    {
        public static string[] ReadPatterns = new string[] { "^read$", "^get$", "^load$" };

        public static OzProcResult In(IOzMH_AnalogSensor c, string stringRep, OzMessage msg)
        {
            if (string.IsNullOrEmpty(stringRep))
            {
                return OzProcResult.NOPROCESS;
            }

            if (handle_Read(c, stringRep, msg))
            {
                return OzProcResult.PROCESS;
            }

            return OzProcResult.NOPROCESS;
        }

        public static string GetHelp()
        {
            return "<B>read</B> - Reads a value";
        }

        private static bool handle_Read(IOzMH_AnalogSensor c, string stringRep, OzMessage msg)
        {
            // Locking on c keeps the pattern check and RequestReading for one sensor object from
            // running at the same time.
            lock (c)
            {
                foreach (var pattern in ReadPatterns)
                {
                    // The ^ and $ anchors require the whole text to match, so "READ" passes but
                    // "read now" does not.
                    if (Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                    {
                        c.RequestReading(msg);
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
