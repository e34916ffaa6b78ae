/*
 * Interprets text commands for a single switch and drives IOzMH_SwitchController through
 * SendSwitchOnOff. In tries nine handlers in a fixed order and returns OK at the first one that
 * accepts the text. The plain on, off, impulse and toggle handlers act at once while holding a
 * lock on c. The handlers that take a number queue a background job that switches, sleeps and
 * switches back while holding the same lock, so other commands that lock c wait until the timed
 * sequence ends. The impulse handlers reuse the delay handlers by passing them a built command
 * string.
 */
using System;
using Ozeki;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki
{
    // IMessageHandler Module for IOzMH_SwitchController
    public class OzMH_SwitchController
    {
        /// <summary>
        /// Order matters where patterns overlap. handle_On's fully anchored patterns reject "on,2",
        /// which then reaches handle_OnDelay. handle_Toggle is last because its pattern matches
        /// "toggle" anywhere in the text.
        /// </summary>
        static public OzProcResult In(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            if (String.IsNullOrEmpty(stringRep))
                return OzProcResult.FAIL;

            if (handle_On(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_OnDelay(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_Impulse(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_InpulseTimes(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_Off(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_OffDelay(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_ImpulseLow(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_InpulseLowTimes(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_Toggle(c, stringRep, msg))
                return OzProcResult.OK;

            return OzProcResult.FAIL;
        }

        /// <summary>
        /// Only the first spelling of each command is listed; OnPatterns and the other arrays
        /// accept more words, such as "high" for on and "low" for off.
        /// </summary>
        static public string GetHelp()
        {
            return
                "\r\n" +
                "<B>on</B> - Switch on" + "\r\n" +
                "<B>on,2</B> - Switch on for 2 sec" + "\r\n" +
                "<B>off</B> - Switch off" + "\r\n" +
                "<B>off,2</B> - Switch off for 2 sec" + "\r\n" +
                "<B>toggle</B> - Change state" + "\r\n" +
                "<B>imp</B> - 1 second impulse" + "\r\n" +
                "<B>imp,3</B> - 1 second impulse 3 times" + "\r\n" +
                "<B>implow</B> - 1 second impulse active low" + "\r\n" +
                "<B>implow,2</B> - 1 second impulse active low 2 times";
        }

        /// <summary>
        /// Switches on at once when the whole text is one of the OnPatterns words, compared
        /// case-insensitively, so "High" and "TRUE" both qualify.
        /// </summary>
        private static bool handle_On(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string onPattern in OnPatterns)
                {
                    Match m = Regex.Match(stringRep, onPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        c.SendSwitchOnOff(true, msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Matches an on word followed by a comma and digits, such as "on,2". It returns true as
        /// soon as the job is queued, before the switch has gone back off.
        /// </summary>
        private static bool handle_OnDelay(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            foreach (string onPattern in OnPatterns)
            {
                // Removing "$" from "^on$" and appending the comma group gives
                // "^on,([0-9][0-9]*)". Only the start is anchored, so text after the digits is not
                // checked.
                string onDelayPattern = onPattern.Replace("$", "")+",([0-9][0-9]*)";
                Match m = Regex.Match(stringRep, onDelayPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    String delay = m.Groups[1].ToString();
                    int delaySec;
                    // A parse failure returns false at once, without trying the other on words.
                    if (!tryParseDelay(delay, out delaySec))
                        return false;

                    // Runs on a background thread so the caller is not blocked for the delay; the
                    // delegate captures c, msg and delaySec.
                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchController)+"/"+nameof(handle_OnDelay),
                        action: delegate () {
                        // The lock is held through the sleep, so the on and off calls of one pulse
                        // are never separated by another command that locks c. Example: "on,2"
                        // switches on, sleeps 2000 ms and switches off.
                        lock (c)
                        {
                            c.SendSwitchOnOff(true, msg);
                            Thread.Sleep(delaySec * 1000);
                            c.SendSwitchOnOff(false, msg);
                        }
                    });

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a bare impulse word by passing "on,1" to handle_OnDelay, which gives one second
        /// on followed by off. That call only queues a job and returns, so holding the lock here
        /// does not wait for the pulse.
        /// </summary>
        private static bool handle_Impulse(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string impulsePattern in ImpulsePatterns)
                {
                    Match m = Regex.Match(stringRep, impulsePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        handle_OnDelay(c, "on,1", msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Repeats the pulse timesInt times, with one second on and one second off in each cycle.
        /// "imp,3" therefore takes about six seconds and ends with the switch off. A count of 0
        /// queues a job that does nothing.
        /// </summary>
        private static bool handle_InpulseTimes(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            foreach (string impulseTimes in ImpulsePatterns)
            {
                string impulseTimesPattern = impulseTimes.Replace("$", "") + ",([0-9][0-9]*)";
                Match m = Regex.Match(stringRep, impulseTimesPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    string times       = m.Groups[1].ToString();
                    int    timesInt;
                    if (!int.TryParse(times, out timesInt))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchController)+"/"+nameof(handle_InpulseTimes),
                        action: delegate ()
                        {
                            lock (c)
                            {
                                for (int i = 0; i < timesInt; ++i)
                                {
                                    c.SendSwitchOnOff(true, msg);
                                    Thread.Sleep(1000);
                                    c.SendSwitchOnOff(false, msg);
                                    Thread.Sleep(1000);
                                }
                            }
                        });

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Active-low counterpart of handle_Impulse: "off,1" goes to handle_OffDelay, giving one
        /// second off and then on.
        /// </summary>
        private static bool handle_ImpulseLow(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string impulsePattern in ImpulseLowPatterns)
                {
                    Match m = Regex.Match(stringRep, impulsePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if(m.Success)
                    {
                        handle_OffDelay(c, "off,1", msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same timing as handle_InpulseTimes with the states swapped, so each cycle is
        /// off and then on, and the switch is left on.
        /// </summary>
        private static bool handle_InpulseLowTimes(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            foreach( string impulseTimes in ImpulseLowPatterns)
            {
                string impulseTimesPattern = impulseTimes.Replace("$", "") + ",([0-9][0-9]*)";
                Match m = Regex.Match(stringRep, impulseTimesPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    string times       = m.Groups[1].ToString();
                    int    timesInt;
                    if (!int.TryParse(times, out timesInt))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchController)+"/"+nameof(handle_InpulseLowTimes),
                        action: delegate () 
                        {
                            lock (c)
                            {
                                for (int i = 0; i < timesInt; ++i)
                                {
                                    c.SendSwitchOnOff(false, msg);
                                    Thread.Sleep(1000);
                                    c.SendSwitchOnOff(true, msg);
                                    Thread.Sleep(1000);
                                }
                            }
                        });

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Switches off at once for any OffPatterns word; "ki" and "low" are accepted as well as
        /// "off" and "false".
        /// </summary>
        private static bool handle_Off(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string offPattern in OffPatterns)
                {
                    Match m = Regex.Match(stringRep, offPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        c.SendSwitchOnOff(false, msg);

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Inverse of handle_OnDelay: off, a sleep of delaySec seconds, then on, all under the lock
        /// on c.
        /// </summary>
        private static bool handle_OffDelay(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            foreach (string offPattern in OffPatterns)
            {
                string offDelayPattern = offPattern.Replace("$", "") + ",([0-9][0-9]*)";
                Match m = Regex.Match(stringRep, offDelayPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    String delay = m.Groups[1].ToString();
                    int delaySec;
                    if (!tryParseDelay(delay, out delaySec))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchController)+"/"+nameof(handle_OffDelay),
                        action: delegate ()
                        {
                            lock (c)
                            {
                                c.SendSwitchOnOff(false, msg);
                                Thread.Sleep(delaySec * 1000);
                                c.SendSwitchOnOff(true, msg);
                            }
                        });

                    return true;
                }
            }
            return false;
        }

        private static bool handle_Toggle(IOzMH_SwitchController c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                // The pattern has no anchors, so any text that contains "toggle", in any case,
                // matches.
                Match m = Regex.Match(stringRep, "toggle", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    // The new state is the negation of c.State, read while the lock is held.
                    c.SendSwitchOnOff(!c.State, msg);

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Also rejects delays above int.MaxValue / 1000 = 2147483 seconds, so that delaySec * 1000
        /// fits in an int: 2147483 * 1000 = 2147483000, which is below 2147483647.
        /// </summary>
        private static bool tryParseDelay(string text, out int delaySec)
        {
            return int.TryParse(text, out delaySec) && delaySec <= int.MaxValue / 1000;
        }

        /// <summary>
        /// Each entry is anchored at both ends; the delay and times handlers derive their patterns
        /// from these arrays by removing "$".
        /// </summary>
        static public string[] OnPatterns      = { "^on$",      "^true$",  "^be$",  "^high$" };
        static public string[] OffPatterns     = { "^off$",     "^false$", "^ki$",  "^low$" };
        static public string[] ImpulsePatterns = { "^imp$",     "^impulse$", "^pulse$" };
        static public string[] ImpulseLowPatterns = { "^implow$", "^impulselow$", "^pulselow$" };
    }
}
