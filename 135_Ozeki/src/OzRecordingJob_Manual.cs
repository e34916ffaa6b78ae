/*
 * A job started and stopped by camera messages, both compared trimmed and case-insensitive, and
 * acted on only while enabled: text equal to MessageTextStart starts recording and MessageTextStop
 * stops it. Updates never start an idle job; they only restart one that was recording.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Manual recording job", ShortName = "Manual")]
    [OzA_Icon("ManualRecording_TypeIcon.svg")]
    [DataContract(Name = "OzRecordingJob_Manual", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = Desc_ManualRecording)]
    [OzA_Description(Desc_ManualRecording)]
    public class OzRecordingJob_Manual : OzRecordingJob
    {
        private const string Desc_ManualRecording = "Start and stop your recording job with specified start / stop messages.";

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("MessageTextStart", Label = "Message text start", Type = typeof(OzGPC_TextBox), GroupBox = "Message",
            TabPage = "General", Order = 1, Description = "Please specify the Start message.", 
            Popup = "When the attached camera receives this message, recording will start.")]
        public string MessageTextStart { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("MessageTextStop", Label = "Message text stop", Type = typeof(OzGPC_TextBox), GroupBox = "Message",
            TabPage = "General", Order = 1, Description = "Please specify the Stop message.", 
            Popup = "When the attached camera receives this message, recording will stop.")]
        public string MessageTextStop { get; set; }

        public override string RecordingType
        {
            get
            {
                return "Manual recording";
            }
        }

        protected override void CaseOfUpdated()
        {
            // Read before StopRecording clears it. A job that was recording restarts with its new
            // settings if still enabled, and an idle job waits for the next start message.
            var wasRecording = IsRecording;
            StopRecording();

            if (wasRecording && Enabled)
            {
                StartRecording();
            }
        }

        protected override void Camera_OnMessageReceived(object sender, OzEventArgs<string> e)
        {
            // Empty or whitespace-only messages are ignored. The start text is tested first, so if
            // both texts are the same, that message never stops recording. A start while recording
            // and a stop while idle only log; a disabled job ignores both silently.
            var text = e.Item.ToLowerInvariant().Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (text == MessageTextStart.ToLowerInvariant().Trim())
            {
                if (IsRecording)
                {
                    Log(LogLevel.Info, "Cannot start recording because it is already started.");
                    return;
                }

                if (Enabled)
                {
                    StartRecording();
                    return;
                }
            }
            else if (text == MessageTextStop.ToLowerInvariant().Trim())
            {
                if (!IsRecording)
                {
                    Log(LogLevel.Info, "Cannot stop recording because it is already stopped.");
                    return;
                }

                if (Enabled)
                {
                    StopRecording();
                    return;
                }
            }
        }
    }
}
