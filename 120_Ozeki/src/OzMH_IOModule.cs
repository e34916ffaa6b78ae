/*
 * Turns text commands such as "getDigitIn,1" or "setDigitOut,1,on" into calls on an
 * IOzMH_IOModule. In tries the input-read, output-read and output-set handlers in that order and
 * returns OK from the first one that accepts the text. Each handler holds a lock on c while it
 * matches the text against its pattern array, converts the one-based command address to a
 * zero-based one and calls the module. The pattern arrays are built once, when the static fields
 * are initialized, from several spellings of each command name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
    // IMessageHandler Module for IOzMH_IOModule
    public class OzMH_IOModule
    {
        /// <summary>
        /// Null or empty text returns FAIL before any regex runs. The three handlers' patterns
        /// differ in prefix or name, so at most one handler can match a given text.
        /// </summary>
        static public OzProcResult In(IOzMH_IOModule c, string stringRep, OzMessage msg)
        {
            if (String.IsNullOrEmpty(stringRep))
                return OzProcResult.FAIL;

            if (handle_ReadDigitalInputState(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_ReadDigitalOutputState(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_SetDigitalOutputState(c, stringRep, msg))
                return OzProcResult.OK;

            return OzProcResult.FAIL;
        }

        /// <summary>
        /// Lists one spelling of each command; the pattern arrays also accept the other name
        /// variants, and a read prefix in place of get.
        /// </summary>
        static public string GetHelp()
        {
            return
                "\r\n" +
                "<B>getDigitIn,1</B> - Return the state of digital input at address 1" + "\r\n" +
                "<B>getDigitOut,1</B> - Return the state of digital output at address 1" + "\r\n" +
                "<B>setDigitOut,1,on</B> - Switch the state of digital output at address 1 to on" + "\r\n" +
                "<B>setDigitOut,1,off</B> - Switch the state of digital output at address 1 to off";
        }

        /// <summary>
        /// Returns false when no pattern matches or the address is unusable, which lets In try the
        /// next handler. Example: "readDigIn,3" matches a pattern built from "DigIn", group 1 is
        /// "3", and the module receives address 2.
        /// </summary>
        static private bool handle_ReadDigitalInputState(IOzMH_IOModule c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in ReadDigitalInputStatePatterns)
                {
                    Match m = Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        int address;
                        // The pattern admits only digits, so parsing fails only when the number
                        // exceeds the int range; the method then returns false at once without
                        // trying the remaining patterns.
                        if (!int.TryParse(m.Groups[1].ToString(), out address))
                            return false;
                        // Command addresses start at 1 and module addresses start at 0.
                        address -= 1;
                        if (address < 0)
                            return false;

                        c.ReadDigitalInputState(address, msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Like the input and set handlers, this one subtracts one, so "getDigitOut,1"
        /// passes address 0 to the module.
        /// </summary>
        static private bool handle_ReadDigitalOutputState(IOzMH_IOModule c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in ReadDigitalOutputStatePatterns)
                {
                    Match m = Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        int address;
                        if (!int.TryParse(m.Groups[1].ToString(), out address))
                            return false;
                        address -= 1;
                        // A command address of 0 becomes -1 and is rejected here.
                        if (address < 0)
                            return false;

                        c.ReadDigitalOutputState(address, msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Accepts only the states "on" and "off"; the address is handled as in the read handlers.
        /// </summary>
        static private bool handle_SetDigitalOutputState(IOzMH_IOModule c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string pattern in SetDigitalOutputStatePatterns)
                {
                    Match m = Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        int address;
                        if (!int.TryParse(m.Groups[1].ToString(), out address))
                            return false;
                        address -= 1;
                        if (address < 0)
                            return false;

                        // Group 2 is any run of letters, but the checks below compare
                        // case-sensitively, so "setDigitOut,1,ON" passes the regex yet ends in
                        // false because no other set pattern matches it.
                        string state = m.Groups[2].ToString();
                        if (state.Equals("on"))
                        {
                            c.SetDigitalOutputState(address, true, msg);

                            return true;
                        }
                        else if (state.Equals("off"))
                        {
                            c.SetDigitalOutputState(address, false, msg);

                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Builds two anchored patterns per name, one with a get prefix and one with a read prefix,
        /// each capturing the address digits in group 1. Example: "DigIn" gives
        /// "^getdigin,([0-9][0-9]*)$" and "^readdigin,([0-9][0-9]*)$". Lowering the name does not
        /// affect matching, because the handlers match with IgnoreCase.
        /// </summary>
        private static string[] buildReadPatterns(params string[] values)
        {
            var list = new List<string>();

            foreach (var value in values)
            {
                list.Add("^get"  + value.ToLower() + ",([0-9][0-9]*)$");
                list.Add("^read" + value.ToLower() + ",([0-9][0-9]*)$");
            }

            return list.ToArray();
        }

        /// <summary>
        /// Builds one pattern per name with a set prefix; group 1 captures the address and group 2
        /// the state word.
        /// </summary>
        private static string[] buildSetPatterns(params string[] values)
        {
            var list = new List<string>();

            foreach (var value in values)
            {
                list.Add("^set" + value.ToLower() + ",([0-9][0-9]*),([a-z]+)$");
            }

            return list.ToArray();
        }

        /// <summary>
        /// Four names with two prefixes give eight patterns. These public static arrays are read on
        /// every call, so replacing them changes which commands are recognised.
        /// </summary>
        public static string[] ReadDigitalInputStatePatterns = buildReadPatterns(
                "DigitalInput",
                "DigitInput",
                "DigitIn",
                "DigIn"
        );
        public static string[] ReadDigitalOutputStatePatterns = buildReadPatterns(
                "DigitalOutput",
                "DigitOutput",
                "DigitOut",
                "DigOut"
        );
        public static string[] SetDigitalOutputStatePatterns = buildSetPatterns(
                "DigitalOutput",
                "DigitOutput",
                "DigitOut",
                "DigOut"
        );
    }
}
