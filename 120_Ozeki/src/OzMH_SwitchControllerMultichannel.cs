/*
 * Interprets commands of the form channel,command[,number] for a multi-channel switch and turns
 * them into SendSwitchOnOffMultichannel calls. Channel 0 addresses every channel from 1 to
 * ChannelCount; any other value must not exceed ChannelCount. In tries the handlers in a fixed
 * order and returns OK from the first one that accepts the text. Immediate commands run under a
 * lock on c. Timed commands queue a background job that holds the same lock across its sleeps, so
 * a timed sequence is not interleaved with other commands that lock c. The impulse handlers reuse
 * the delay handlers by building command strings.
 */
using System;
using Ozeki;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki
{
    // IMessageHandler Module for IOzMH_SwitchControllerMultichannel
    public class OzMH_SwitchControllerMultichannel
    {
        /// <summary>
        /// The base patterns end in "$" right after the word, so "1,on,2" fails handle_On and is
        /// taken by handle_OnDelay. Every pattern here is anchored at both ends.
        /// </summary>
        static public OzProcResult In(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            if (String.IsNullOrEmpty(stringRep))
                return OzProcResult.FAIL;

            if (handle_On(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_OnDelay(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_Off(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_OffDelay(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_Impulse(c, stringRep, msg))
                return OzProcResult.OK;

            if (handle_InpulseTimes(c, stringRep, msg))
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
        /// Channel 0 in these examples means all channels; the other words in OnPatterns and
        /// OffPatterns are accepted too.
        /// </summary>
        static public string GetHelp()
        {
            return
                "\r\n" +
                "<B>0,on</B> - Switch all channels on" + "\r\n" +
                "<B>1,on</B> - Switch channel 1 on" + "\r\n" +
                "<B>0,on,2</B> - Switch all channels on for 2 sec" + "\r\n" +
                "<B>1,on,2</B> - Switch channel 1 on for 2 sec" + "\r\n" +
                "<B>0,off</B> - Switch all channels off" + "\r\n" +
                "<B>1,off</B> - Switch channel 1 off" + "\r\n" +
                "<B>0,off,2</B> - Switch all channels off for 2 sec" + "\r\n" +
                "<B>1,off,2</B> - Switch channel 1 off for 2 sec" + "\r\n" +
                "<B>0,toggle</B> - Change state of all channels" + "\r\n" +
                "<B>1,toggle</B> - Change state of channel 1" + "\r\n" +
                "<B>0,imp</B> - 1 second impulse of all channels" + "\r\n" +
                "<B>1,imp</B> - 1 second impulse of channel 1" + "\r\n" +
                "<B>0,imp,3</B> - 1 second impulse 3 times of all channels" + "\r\n" +
                "<B>1,imp,3</B> - 1 second impulse 3 times of channel 1" + "\r\n" +
                "<B>0,implow</B> - 1 second impulse active low of all channels" + "\r\n" +
                "<B>1,implow</B> - 1 second impulse active low of channel 1" + "\r\n" +
                "<B>0,implow,2</B> - 1 second impulse active low 2 times of all channels" + "\r\n" +
                "<B>1,implow,2</B> - 1 second impulse active low 2 times of channel 1";
        }

        /// <summary>
        /// Group 1 holds the channel digits from frame. Example: "2,on" switches channel 2 on,
        /// while "0,on" switches channels 1 through ChannelCount on, one after another.
        /// </summary>
        private static bool handle_On(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string onPattern in OnPatterns)
                {
                    Match m = Regex.Match(stringRep, onPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        byte channelNumber;
                        // A channel that does not parse as a byte or is above ChannelCount returns
                        // false immediately, so no other on word is tried and In moves on to the
                        // next handler.
                        if (!tryParseChannel(c, m.Groups[1].ToString(), out channelNumber))
                            return false;
                        if (channelNumber != 0)
                        {
                            c.SendSwitchOnOffMultichannel(channelNumber, true, msg);

                            return true;
                        }
                        else
                        {
                            modifyAllChannels(c, true, msg);

                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Validates the channel and the delay before queueing anything, so a bad command changes
        /// no outputs. It returns true once the job is queued, before the timed part has run.
        /// </summary>
        private static bool handle_OnDelay(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            foreach(string onPattern in OnPatterns)
            {
                // The end anchor is kept: "^([0-9][0-9]*),on$" becomes
                // "^([0-9][0-9]*),on,([0-9][0-9]*)$", so "1,on,2" gives channel "1" in group 1 and
                // delay "2" in group 2.
                string onDelayPattern = onPattern.Replace("$", ",([0-9][0-9]*)$");
                Match m = Regex.Match(stringRep, onDelayPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    String channel = m.Groups[1].ToString();
                    byte channelNumber;
                    if (!tryParseChannel(c, channel, out channelNumber))
                        return false;
                    String delay = m.Groups[2].ToString();
                    int delaySec;
                    if (!tryParseDelay(delay, out delaySec))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchControllerMultichannel)+"/"+nameof(handle_OnDelay),
                        action: delegate () 
                        {
                            // Holding the lock across the sleep keeps the on and off calls of one
                            // command together. For channel 0, all channels switch on, and after
                            // delaySec seconds all switch off.
                            lock (c)
                            {
                                if (channelNumber != 0)
                                {
                                    c.SendSwitchOnOffMultichannel(channelNumber, true, msg);
                                    Thread.Sleep(delaySec * 1000);
                                    c.SendSwitchOnOffMultichannel(channelNumber, false, msg);
                                }
                                else
                                {
                                    modifyAllChannels(c, true, msg);
                                    Thread.Sleep(delaySec * 1000);
                                    modifyAllChannels(c, false, msg);
                                }
                            }
                        });
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like handle_On but sends the state false.
        /// </summary>
        private static bool handle_Off(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string offPattern in OffPatterns)
                {
                    Match m = Regex.Match(stringRep, offPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        byte channelNumber;
                        if (!tryParseChannel(c, m.Groups[1].ToString(), out channelNumber))
                            return false;
                        if (channelNumber != 0)
                        {
                            c.SendSwitchOnOffMultichannel(channelNumber, false, msg);

                            return true;
                        }
                        else
                        {
                            modifyAllChannels(c, false, msg);

                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Inverse of handle_OnDelay: the channel, or all channels, go off first and come back on
        /// after delaySec seconds.
        /// </summary>
        private static bool handle_OffDelay(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            foreach (string offPattern in OffPatterns)
            {
                string offDelayPattern = offPattern.Replace("$", ",([0-9][0-9]*)$");
                Match m = Regex.Match(stringRep, offDelayPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    String channel = m.Groups[1].ToString();
                    byte channelNumber;
                    if (!tryParseChannel(c, channel, out channelNumber))
                        return false;
                    String delay = m.Groups[2].ToString();
                    int delaySec;
                    if (!tryParseDelay(delay, out delaySec))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchControllerMultichannel)+"/"+nameof(handle_OffDelay),
                        action: delegate ()
                        {
                            lock (c)
                            {
                                if (channelNumber != 0)
                                {
                                    c.SendSwitchOnOffMultichannel(channelNumber, false, msg);
                                    Thread.Sleep(delaySec * 1000);
                                    c.SendSwitchOnOffMultichannel(channelNumber, true, msg);
                                }
                                else
                                {
                                    modifyAllChannels(c, false, msg);
                                    Thread.Sleep(delaySec * 1000);
                                    modifyAllChannels(c, true, msg);
                                }
                            }
                        });

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles "channel,imp" by sending a built "channel,on,1" command through handle_OnDelay,
        /// which gives a one-second pulse. The original channel text is reused, so "01,imp" becomes
        /// "01,on,1".
        /// </summary>
        private static bool handle_Impulse(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string impulsePattern in ImpulsePatterns)
                {
                    Match m = Regex.Match(stringRep, impulsePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        string channelNumber = m.Groups[1].ToString();
                        byte channelValue;
                        if (!tryParseChannel(c, channelNumber, out channelValue))
                            return false;

                        if (channelValue != 0)
                        {
                            handle_OnDelay(c, channelNumber + ",on,1", msg);

                            return true;
                        }
                        else
                        {
                            // For channel 0, one job is queued per channel. Each job holds the
                            // lock on c while it sleeps, so the jobs cannot overlap and the pulses
                            // follow one another rather than happening together.
                            for (byte i = 1; i <= c.ChannelCount; ++i)
                            {
                                handle_OnDelay(c, i + ",on,1", msg);
                            }

                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Validates the channel and the count, then queues one job that repeats the pulse timesInt
        /// times; a count of 0 gives a job that does nothing.
        /// </summary>
        private static bool handle_InpulseTimes(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            foreach (string impulsePattern in ImpulsePatterns)
            {
                string impulsePatternTimes = impulsePattern.Replace("$", ",([0-9][0-9]*)$");
                Match m = Regex.Match(stringRep, impulsePatternTimes, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    string channel = m.Groups[1].ToString();
                    byte channelNumber;
                    if (!tryParseChannel(c, channel, out channelNumber))
                        return false;
                    String times = m.Groups[2].ToString();
                    int timesInt;
                    if (!int.TryParse(times, out timesInt))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchControllerMultichannel)+"/"+nameof(handle_InpulseTimes),
                        action: delegate ()
                        {
                            lock (c)
                            {
                                // Example: "0,imp,2" with ChannelCount 3 pulses channels 1, 2 and
                                // 3 in turn for two seconds each, and repeats the round twice.
                                // That takes about 12 seconds, all under one lock.
                                for (int i = 0; i < timesInt; ++i)
                                {
                                    if (channelNumber != 0)
                                    {
                                        c.SendSwitchOnOffMultichannel(channelNumber, true, msg);
                                        Thread.Sleep(1000);
                                        c.SendSwitchOnOffMultichannel(channelNumber, false, msg);
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        for (byte j = 1; j <= c.ChannelCount; ++j)
                                        {
                                            c.SendSwitchOnOffMultichannel(j, true, msg);
                                            Thread.Sleep(1000);
                                            c.SendSwitchOnOffMultichannel(j, false, msg);
                                            Thread.Sleep(1000);
                                        }
                                    }
                                }
                            }
                        });
                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Active-low counterpart of handle_Impulse: it builds "channel,off,1" for handle_OffDelay,
        /// giving one second off and then on. Channel 0 queues one such job per channel.
        /// </summary>
        private static bool handle_ImpulseLow(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                foreach (string impulseLowPattern in ImpulseLowPatterns)
                {
                    Match m = Regex.Match(stringRep, impulseLowPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    if (m.Success)
                    {
                        string channelNumber = m.Groups[1].ToString();
                        byte channelValue;
                        if (!tryParseChannel(c, channelNumber, out channelValue))
                            return false;

                        if (channelValue != 0)
                        {
                            handle_OffDelay(c, channelNumber + ",off,1", msg);

                            return true;
                        }
                        else
                        {
                            for (byte i = 1; i <= c.ChannelCount; ++i)
                            {
                                handle_OffDelay(c, i + ",off,1", msg);
                            }

                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Has the same structure as handle_InpulseTimes with the states swapped, so each pulse is
        /// off and then on, and the channels are left on.
        /// </summary>
        private static bool handle_InpulseLowTimes(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            foreach (string impulseLowPattern in ImpulseLowPatterns)
            {
                string impulseLowPatternTimes = impulseLowPattern.Replace("$", ",([0-9][0-9]*)$");
                Match m = Regex.Match(stringRep, impulseLowPatternTimes, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    string channel = m.Groups[1].ToString();
                    byte channelNumber;
                    if (!tryParseChannel(c, channel, out channelNumber))
                        return false;
                    String times = m.Groups[2].ToString();
                    int timesInt;
                    if (!int.TryParse(times, out timesInt))
                        return false;

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                        source: nameof(OzMH_SwitchControllerMultichannel)+"/"+nameof(handle_InpulseLowTimes),
                        action: delegate ()
                        {
                            lock (c)
                            {
                                for (int i = 0; i < timesInt; ++i)
                                {
                                    if (channelNumber != 0)
                                    {
                                        c.SendSwitchOnOffMultichannel(channelNumber, false, msg);
                                        Thread.Sleep(1000);
                                        c.SendSwitchOnOffMultichannel(channelNumber, true, msg);
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        for (byte j = 1; j <= c.ChannelCount; ++j)
                                        {
                                            c.SendSwitchOnOffMultichannel(j, false, msg);
                                            Thread.Sleep(1000);
                                            c.SendSwitchOnOffMultichannel(j, true, msg);
                                            Thread.Sleep(1000);
                                        }
                                    }
                                }
                            }
                        });

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches "channel,toggle" with both ends anchored.
        /// </summary>
        private static bool handle_Toggle(IOzMH_SwitchControllerMultichannel c, String stringRep, OzMessage msg)
        {
            lock (c)
            {
                Match m = Regex.Match(stringRep, frame("toggle"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (m.Success)
                {
                    byte channelNumber;
                    if (!tryParseChannel(c, m.Groups[1].ToString(), out channelNumber))
                        return false;
                    if (channelNumber != 0)
                    {
                        // The new state is the negation of GetState for that channel, read while
                        // the lock is held.
                        c.SendSwitchOnOffMultichannel(channelNumber, !c.GetState(channelNumber,msg), msg);
                        return true;
                    }
                    else
                    {
                        // Each channel is read and flipped on its own, so channels end in opposite
                        // states rather than all in the same one. Example: with channel 1 on and
                        // channel 2 off, channel 1 ends off and channel 2 ends on.
                        for (byte i = 1; i <= c.ChannelCount; i++)
                        {
                            c.SendSwitchOnOffMultichannel(i, !c.GetState(i,msg), msg);
                        }

                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the same state to channels 1 through ChannelCount in ascending order. It takes no
        /// lock itself; every caller calls it while holding the lock on c.
        /// </summary>
        private static void modifyAllChannels(IOzMH_SwitchControllerMultichannel c, bool state, OzMessage msg)
        {
                for (byte i = 1; i <= c.ChannelCount; ++i)
                {
                    c.SendSwitchOnOffMultichannel(i, state, msg);
                }
        }

        /// <summary>
        /// byte.TryParse fails for values above 255, so "300" is rejected before the ChannelCount
        /// check. 0 is accepted here, and the callers treat it as all channels.
        /// </summary>
        private static bool tryParseChannel(IOzMH_SwitchControllerMultichannel c, string text, out byte channelNumber)
        {
            return byte.TryParse(text, out channelNumber) && channelNumber <= c.ChannelCount;
        }

        /// <summary>
        /// Uses the same bound as the single-channel controller: at most 2147483 seconds, so
        /// delaySec * 1000 stays within the int range.
        /// </summary>
        private static bool tryParseDelay(string text, out int delaySec)
        {
            return int.TryParse(text, out delaySec) && delaySec <= int.MaxValue / 1000;
        }

        /// <summary>
        /// Wraps a command word in a leading channel group and an end anchor. Example: frame("on")
        /// gives "^([0-9][0-9]*),on$".
        /// </summary>
        private static string frame(string text)
        {
            return "^([0-9][0-9]*)," + text + "$";
        }

        /// <summary>
        /// Each pattern has the channel in group 1; the delay and times handlers replace "$" to add
        /// group 2.
        /// </summary>
        static public string[] OnPatterns         = { frame("on"),      frame("true"),  frame("be"),   frame("high") };
        static public string[] OffPatterns        = { frame("off"),     frame("false"), frame("ki"),   frame("low") };
        static public string[] ImpulsePatterns    = { frame("imp"),     frame("impulse"), frame("pulse") };
        static public string[] ImpulseLowPatterns = { frame("implow"),  frame("impulselow"), frame("pulselow") };
    }
}
