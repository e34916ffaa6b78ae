/*
 * Handles the text messages sent to the brick's speaker. Each message is offered in turn to the
 * system-message handler, the help handler, the local beep handler and the shared buzzer handler,
 * and the base class gets it only if none of them claims it. The beep handler accepts an off
 * command, the phrase "hungarian anthem", or a three-part "volume frequency duration" command.
 * Each accepted tone becomes a PLAYTONE direct command sent through SendLegoData. Playback blocks
 * the calling thread with Thread.Sleep for each tone's duration plus 100 ms, so the notes of a
 * sequence play one after another.
 */
using System;
using System.Text;
using Ozeki.Common;
using System.Threading;
using System.Runtime.Serialization;
using Ozeki.Ext.HW;
using System.Text.RegularExpressions;
using static Ozeki.OzMH_Buzzer;

namespace Ozeki
{
    [OzA_NiceTypeName("Speaker", ShortName = "Speaker")]
    [OzA_Icon("EV3_Speaker_TypeIcon.svg", Mini16x16 = "EV3_Speaker.svg")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Lego Battery. ")]
    [OzA_Description("This is the speaker of the Lego brick.")]
    [DataContract(Name = "OzC_LegoDev_Speaker", Namespace = "Ozeki")]
    public class OzC_LegoDev_Speaker : OzC_LegoDev, IOzMH_Help, IOzMH_Buzzer, IOzLegoSpeaker
    {
        /// <summary>
        /// The first handler that returns Processed wins, so the order matters. Because handleBeep
        /// runs before OzMH_Buzzer.In, this class handles the off patterns and three-part commands
        /// itself.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string message = task.Message.Text.Trim();

            if (OzMH_SystemMessages.In(this, message, task.Message) == OzProcResult.Processed)
            { return OzProcResult.Processed; }

            if (OzMH_Help.In(this, message, task.Message) == OzProcResult.Processed)
            { return OzProcResult.Processed; }

            if (handleBeep(message) == OzProcResult.Processed)
            { return OzProcResult.Processed; }

            if (OzMH_Buzzer.In(this, message) == OzProcResult.Processed)
            { return OzProcResult.Processed; }

            return base.In(task);
        }

        /// <summary>
        /// Returns Ignored for anything it cannot fully parse, so the later handlers still get the
        /// message. For example, "20 C5 300" splits into 3 parts and gives volume 20. "C5" fails
        /// UInt16.TryParse, so TryConvertNote turns it into a frequency. The duration is 300, and
        /// after the tone the method sleeps for 400 ms.
        /// </summary>
        private OzProcResult handleBeep(string message)
        {
            if (speakerOff(message))
            {
                return OzProcResult.Processed;
            }

            if (hungarianAnthem(message))
            {
                return OzProcResult.Processed;
            }

            // The split uses both commas and spaces and drops empty entries, so "20, 440, 300" and
            // "20 440 300" both give three parts.
            string[] parts = message.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length != 3)
            {
                return OzProcResult.Ignored;
            }

            //strings
            string vol_str = parts[0];
            string freq_str = parts[1];
            string dur_str = parts[2];

            byte volume;
            // The volume must parse as a byte and be at most 100. For example, "150" parses but is
            // rejected as too large.
            if (!Byte.TryParse(vol_str, out volume) || volume < 0 || volume > 100)
            {
                return OzProcResult.Ignored;
            }

            ushort tonefreq;
            // The frequency may be a plain number or a note name. Either way it must end up
            // between 250 and 10000 Hz, so "100" is ignored.
            if (((!UInt16.TryParse(freq_str, out tonefreq)) && (!TryConvertNote(freq_str, out tonefreq)))
                || (tonefreq < 250) || (tonefreq > 10000))
            {
                return OzProcResult.Ignored;
            }

            ushort toneduration;
            if (!UInt16.TryParse(dur_str, out toneduration) || toneduration < 0)
            {
                return OzProcResult.Ignored;
            }

            playFreqM2M(volume, tonefreq, toneduration);
            // Blocks until the tone has finished plus a 100 ms gap, so this call returns only
            // after the tone has played.
            Thread.Sleep(toneduration + 100);
            return OzProcResult.Processed;
        }

        /// <summary>
        /// Checks the message against the shared off patterns, ignoring case and culture. On a
        /// match it sends a tone at volume 0 for 1 ms instead of a separate stop command.
        /// </summary>
        private bool speakerOff(string message)
        {
            foreach (string pattern in OzMH_SwitchController.OffPatterns)
            {
                if (Regex.Match(message, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
                {
                    playFreqM2M(0, 250, 1); //play sound with frequency of 250 Hz
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the exact phrase after trimming, ignoring case. Each note of
        /// OzMH_Buzzer.HungarianAnthem is played at volume 10, and notes that TryConvertNote cannot
        /// convert are skipped. The caller is blocked until the whole tune has played.
        /// </summary>
        private bool hungarianAnthem(string message)
        {
            if (message.Trim().ToLowerInvariant() != "hungarian anthem")
            {
                return false;
            }

            foreach (var note in OzMH_Buzzer.HungarianAnthem)
            {
                ushort frequency;
                if (!TryConvertNote(note.Key, out frequency))
                {
                    continue;
                }

                ushort duration = note.Value;

                playFreqM2M(10, frequency, duration);
                Thread.Sleep(duration + 100);
            }

            return true;
        }

        /// <summary>
        /// Appends the speaker commands to the help text built by the base class.
        /// </summary>
        public override string GetHelpMsg()
        {
            var sb = new StringBuilder(base.GetHelpMsg());
            sb.AppendLine("*****************************************");
            sb.AppendLine("   Lego brick buzzer");
            sb.AppendLine("*****************************************");
            sb.AppendLine("off - turn off the buzzer");
            sb.AppendLine("beep - Play sound");
            sb.AppendLine("0-100, 250-10000, 0 - Volume, sound frequency, duration (in millisec, 0 is endless)");
            sb.AppendLine("20 C5 300 - Play 'C5' note at 20% volume for 300ms");
            sb.AppendLine("Hungarian anthem - Play the national anthem of Hungary");
            return sb.ToString();
        }

        /// <summary>
        /// Plays the start-up tones on the caller's thread, so the call blocks for about 1.5 s.
        /// </summary>
        public void Beep()
        {
            playStartUpTonesWithDelay();
        }

        /// <summary>
        /// Runs the same tone sequence as a background CPU job, so the caller is not blocked.
        /// </summary>
        private void playStartUpTones()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzC_LegoDev_Speaker/playStartUpTones", playStartUpTonesWithDelay);
        }

        /// <summary>
        /// Plays 440 Hz for 1000 ms, then 392 Hz and 523 Hz for 100 ms each. Each sleep adds 100 ms
        /// to the tone length so the tones do not overlap.
        /// </summary>
        private void playStartUpTonesWithDelay()
        {
            playFreqM2M(50, 440, 1000);
            Thread.Sleep(1100);

            playFreqM2M(50, 392, 100);
            Thread.Sleep(200);

            playFreqM2M(50, 523, 100);
            Thread.Sleep(200);
        }

        /// <summary>
        /// Builds the packet as the direct-command prefix, the PLAYTONE opcode, a single volume
        /// byte, and then the frequency and the duration, each packed by getPackedOutputHexString
        /// with size 2. It sends the packet with no reply callback.
        /// </summary>
        private void playFreqM2M(byte volume, ushort freq, ushort duration)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "playFreqM2M duration: " + duration.ToString() + " freq: " + freq.ToString() + " volume: " + volume.ToString());

            byte[] freqBa = OzProtocolLego.getPackedOutputHexString(freq, 2);
            byte[] durationBa = OzProtocolLego.getPackedOutputHexString(duration, 2);
            byte[] bytes = CyneTraStrings.ConcatByteArrays(new[] { OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,
                                                                OzProtocolLego.PLAYTONE,
                                                                new Byte[]{volume},
                                                                freqBa,
                                                                durationBa });
            SendLegoData(bytes, null);
        }
    }

    /// <summary>
    /// Empty serializable configuration type for Lego devices. OzConfigOfCLegoSensor derives from
    /// it.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_CLegoDev", Namespace = "Ozeki")]
    public class OzConf_CLegoDev : OzConf_C_Chat
    {
    }
}
