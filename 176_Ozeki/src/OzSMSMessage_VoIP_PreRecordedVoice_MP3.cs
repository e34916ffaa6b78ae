/*
 * Defines a voice message that plays an uploaded MP3 file. Its Attachments list is persisted, and
 * the form shows it as an upload control whose InitParameters begin with ".mp3". The
 * SMSMessageType override reports AUDIO_MP3, so the class has a fixed message type. The class is
 * sealed and derives from the voice message base.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// <para>Represents an SMS message type that holds an MP3 audio message.</para>
    /// </summary>
    [OzA_NiceTypeName("Prerecorded voice (mp3) message", ShortName = "Voice (mp3)")]
    [DataContract(Name = "OzSMSMessage_PreRecordedVoice_MP3", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "This message type can be used to send prerecorded voice messages to phones.")]
    public sealed class OzSMSMessage_VoIP_PreRecordedVoice_MP3 : OzSMSMessage_VoIP
    {
        /// <summary>
        /// The collection of attached files.
        /// </summary>
        [OzA_Form("Attachments", Type = typeof(OzGPC_AttachmentUpload), Label = "File to play. (.mp3 file)", TabPage = "General", GroupBox = "Sms settings", InitParameters = new object[] { ".mp3", false, OzGPC_AttachmentUpload.OzAttachmentStyle.Normal }, LabelPosition = OzA.LabelPosition.Above)]
        [OzA_List("Attachments", Type = typeof(OzGPC_AttachmentLabel))]
        [DataMember]
        public OzAttachmentList Attachments { get; set; }

        /// <summary>
        /// A constant with no setter, so every instance reports AUDIO_MP3 whatever its attachments
        /// hold.
        /// </summary>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.AUDIO_MP3; }
        }
    }
}
