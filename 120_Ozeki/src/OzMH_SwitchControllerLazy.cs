/*
 * Maps message text to on or off for IOzMH_SwitchControllerLazy. Each handler locks c, matches
 * msg.Text against a start-anchored pattern and calls SendSwitchOnOff. In checks on before off and
 * returns FAIL when neither pattern matches.
 */
using System.Text.RegularExpressions;

namespace Ozeki
{
    // IMessageHandler Module for IOzMH_SwitchControllerLazy
    public class OzMH_SwitchControllerLazy
    {
        static public OzProcResult In(IOzMH_SwitchControllerLazy c, OzMessage msg)
        {
            if (handle_On(c, msg))
                return OzProcResult.OK;

            if (handle_Off(c, msg))
                return OzProcResult.OK;

            return OzProcResult.FAIL;
        }

        private static bool handle_On(IOzMH_SwitchControllerLazy c, OzMessage msg)
        {
            lock (c)
            {
                Match m = Regex.Match(msg.Text, OnPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    c.SendSwitchOnOff(true, msg);

                    return true;
                }
                return false;
            }
        }

        private static bool handle_Off(IOzMH_SwitchControllerLazy c, OzMessage msg)
        {
            lock (c)
            {
                Match m = Regex.Match(msg.Text, OffPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    c.SendSwitchOnOff(false, msg);

                    return true;
                }
                return false;
            }
        }

        static public string GetHelp()
        {
            return
                "\r\n" +
                "<B>on</B> - Switch on" + "\r\n" +
                "<B>off</B> - Switch off";
        }

        /// <summary>
        /// The trailing ".*" allows anything after the word, so "on,5" and "online" both count as
        /// on, and "offline" counts as off. Empty text matches neither pattern.
        /// </summary>
        static public string OnPattern = @"^on.*";
        static public string OffPattern = @"^off.*";
    }
}
