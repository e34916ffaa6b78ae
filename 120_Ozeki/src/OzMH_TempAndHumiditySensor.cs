/*
 * Answers temperature and humidity read commands for a sensor. In tries the temperature patterns
 * and then the humidity patterns, and the first match calls the matching read method with the
 * incoming message and returns Processed. Text matching neither, or empty text, returns Ignored.
 * GetHelp returns the short command forms as HTML-bolded help lines.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzMH_TempAndHumiditySensor
    {
        /// <summary>
        /// Anchored at both ends and matched case-insensitively, so the whole text must equal a
        /// command, e.g. "ReadTemp" matches but "readtemp now" does not.
        /// </summary>
        public static string[] ReadTemperaturePatterns = new string[]
        {
            "^readtemp$",
            "^readtemperature$",
            "^gettemp$",
            "^gettemperature$"
        };

        public static string[] ReadHumidityPatterns = new string[]
        {
            "^readhum$",
            "^readhumidity$",
            "^gethum$",
            "^gethumidity$"
        };

        public static OzProcResult In(IOzMH_TempAndHumiditySensor c, string stringRep, OzMessage msg)
        {
            if (string.IsNullOrEmpty(stringRep))
                return OzProcResult.Ignored;

            if (handle_ReadTemperature(c, stringRep, msg))
                return OzProcResult.Processed;

            if (handle_ReadHumidity(c, stringRep, msg))
                return OzProcResult.Processed;

            return OzProcResult.Ignored;
        }

        public static string GetHelp()
        {
            var sb = new StringBuilder();
            sb.Append("<B>readtemp</B> - Reads the temperature\r\n");
            sb.Append("<B>readhum</B> - Reads the humidity");

            return sb.ToString();
        }

        private static bool handle_ReadTemperature(IOzMH_TempAndHumiditySensor c, string stringRep, OzMessage msg)
        {
            // The lock on the sensor covers both the pattern scan and the read call, so concurrent
            // commands to the same sensor run one at a time.
            lock (c)
            {
                foreach (string pattern in ReadTemperaturePatterns)
                {
                    if (Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                    {
                        c.ReadTemperature(msg);
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool handle_ReadHumidity(IOzMH_TempAndHumiditySensor c, string stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in ReadHumidityPatterns)
                {
                    if (Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                    {
                        c.ReadHumidity(msg);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
