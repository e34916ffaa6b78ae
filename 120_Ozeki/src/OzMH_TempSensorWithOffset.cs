/*
 * Answers temperature and offset commands for a sensor that supports an offset. In tries
 * read-temperature, then read-offset, then set-offset patterns; the first match calls the sensor
 * with the message and returns Processed, while empty or unmatched text returns Ignored. Each
 * handler runs its match and sensor call under a lock on the sensor, so commands to one sensor do
 * not interleave. GetHelp lists the short command forms.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzMH_TempSensorWithOffset
    {
        /// <summary>
        /// Anchored with ^ and $, so "readtemp" cannot match "readtempoffset" and the earlier read
        /// check never captures an offset command.
        /// </summary>
        public static string[] ReadTemperaturePatterns = new string[]
        {
            "^readtemp$",
            "^readtemperature$",
            "^gettemp$",
            "^gettemperature$"
        };

        public static string[] GetTemperatureOffsetPatterns = new string[]
        {
            "^readtempoffset$",
            "^readtemperatureoffset$",
            "^gettempoffset$",
            "^gettemperatureoffset$"
        };

        /// <summary>
        /// Group 1 takes an optional single non-digit character as the sign; only "-" negates, so "+", a space or a
        /// letter all give a positive value. Group 2 is digits only.
        /// </summary>
        public static string[] SetTemperatureOffsetPatterns = new string[]
        {
            "^settempoffset,([^0-9\n]?)([0-9][0-9]*)$",
            "^settemperatureoffset,([^0-9\n]?)([0-9][0-9]*)$",
        };

        public static OzProcResult In(IOzMH_TempSensorWithOffset c, string stringRep, OzMessage msg)
        {
            if (string.IsNullOrEmpty(stringRep))
                return OzProcResult.Ignored;


            // Order matters only for cost; the anchored patterns are disjoint, so each text can
            // match at most one handler.
            if (handle_ReadTemperature(c, stringRep, msg))
                return OzProcResult.Processed;

            if (handle_ReadTemperatureOffset(c, stringRep, msg))
                return OzProcResult.Processed;

            if (handle_SetTemperatureOffset(c, stringRep, msg))
                return OzProcResult.Processed;

            return OzProcResult.Ignored;
        }

        public static string GetHelp()
        {
            var sb = new StringBuilder();
            sb.Append("\r\n");
            sb.Append("<B>readtemp</B> - Reads the temperature\r\n");
            sb.Append("<B>readtempoffset</B> - Reads the temperature offset\r\n");
            // The parsed number is passed to SetTemperatureOffset unscaled, so
            // "settempoffset,+100" reaches the sensor as 100.
            sb.Append("<B>settempoffset,+100</B> - Sets the temperature offset to +1 Celsius degree");
            sb.Append("\r\n");

            return sb.ToString();
        }

        private static bool handle_ReadTemperature(IOzMH_TempSensorWithOffset c, string stringRep, OzMessage msg)
        {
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

        private static bool handle_ReadTemperatureOffset(IOzMH_TempSensorWithOffset c, string stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in GetTemperatureOffsetPatterns)
                {
                    if (Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                    {
                        c.ReadTemperatureOffset(msg);
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool handle_SetTemperatureOffset(IOzMH_TempSensorWithOffset c, string stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in SetTemperatureOffsetPatterns)
                {
                    Match m = Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        string sign = m.Groups[1].ToString();
                        // Worked example: "settempoffset,-25" gives sign "-" and digits "25", so
                        // value is -25; "settempoffset,+100" gives 100, and "settempoffset,,5"
                        // gives sign "," and value 5. Digits beyond the int range make int.Parse
                        // throw OverflowException, which leaves In.
                        int value = int.Parse(m.Groups[2].ToString());

                        if (sign.Equals("-"))
                            value = value * -1;

                        c.SetTemperatureOffset(msg, value);

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
