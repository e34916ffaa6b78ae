/*
 * Defines a voice message that plays an uploaded WAV file. Its Attachments list is persisted, and
 * the form shows it as an upload control whose InitParameters begin with ".wav". The
 * SMSMessageType override reports AUDIO_WAV, so the class has a fixed message type. The class is
 * sealed and derives from the voice message base.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// <para>Represents an SMS message type that holds a WAV audio message.</para>
    /// </summary>
    [OzA_NiceTypeName("Prerecorded voice (wav) message", ShortName = "Voice (wav)")]
    [DataContract(Name = "OzSMSMessage_PreRecordedVoice_Wav", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "This message type can be used to send prerecorded voice messages to phones.")]
    public sealed class OzSMSMessage_VoIP_PreRecordedVoice_WAV : OzSMSMessage_VoIP
    {
        /// <summary>
        /// The collection of attached files.
        /// </summary>
        [OzA_Form("Attachments", Type = typeof(OzGPC_AttachmentUpload), Label = "File to play. (.wav file)", TabPage = "General", GroupBox = "Sms settings", InitParameters = new object[] { ".wav", false, OzGPC_AttachmentUpload.OzAttachmentStyle.Normal }, LabelPosition = OzA.LabelPosition.Above)]
        [OzA_List("Attachments", Type = typeof(OzGPC_AttachmentLabel))]
        [DataMember]
        public OzAttachmentList Attachments { get; set; }

        /// <summary>
        /// A constant with no setter, so every instance reports AUDIO_WAV whatever its attachments
        /// hold.
        /// </summary>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.AUDIO_WAV; }
        }
    }
}
