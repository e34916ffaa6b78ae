/*
 * Accepts a bare number as a PWM command and passes it to SendPwmChange on
 * IOzMH_SwitchControllerWithPWM. In returns FAIL for empty text and for anything but digits.
 */
using System;
using System.Text.RegularExpressions;

namespace Ozeki
{
    // IMessageHandler Module for IOzMH_SwitchControllerWithPWM
    public class OzMH_SwitchControllerWithPWM
    {
        static public OzProcResult In(IOzMH_SwitchControllerWithPWM c, String stringRep)
        {
            if (String.IsNullOrEmpty(stringRep))
                return OzProcResult.FAIL;

            if (handle_Int(c, stringRep))
                return OzProcResult.OK;
            
            return OzProcResult.FAIL;
        }

        static public string GetHelp()
        {
            return
                "\r\n" +
                "<B>0-255</B> - Set a PWM value" +
                "<BR>"
                ;
        }

        private static bool handle_Int(IOzMH_SwitchControllerWithPWM c, String stringRep)
        {
            lock (c)
            {
                // The match is anchored, so only text made of digits (optionally surrounded by
                // whitespace) passes, including "0". The whole string is then converted.
                Match m = Regex.Match(stringRep, @"^\s*[0-9]+\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    double intValue = CyneTraStrings.ToDoubleInvariant(stringRep);

                    c.SendPwmChange(intValue);

                    return true;
                }
                return false;
            }
        }
    }
}
