/*
 * Defines a voice message whose content is text to be spoken. It overrides MessageText only to add
 * the DataMember and form attributes, and reports AUDIO_TEXT as its message type.
 */
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// <para>Represents an SMS message type that holds a text to speech message.</para>
    /// </summary>
    [OzA_NiceTypeName("Text to speech message", ShortName = "Text to speech")]
    [DataContract(Name = "OzSMSMessage_VoIP_TextToSpeech", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "This message type can be used to text to speech messages to phones.")]
    public sealed class OzSMSMessage_VoIP_TextToSpeech : OzSMSMessage_VoIP
    {
        /// <summary>
        /// Both accessors pass straight through to the base property, so the stored text is
        /// unchanged.
        /// </summary>
        [DataMember]
        [OzA_Form("MessageText", Label = "Text to Voice", Type = typeof(OzGPC_TextArea), GroupBox = "Sms settings", TabPage = "General", CSSStyle = "width: 100%", LabelPosition = OzA.LabelPosition.Before_top_left)]
        public override string MessageText
        {
            get { return base.MessageText; }
            set { base.MessageText = value; }
        }

        /// <summary>
        /// A constant with no setter, so every instance reports AUDIO_TEXT.
        /// </summary>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.AUDIO_TEXT; }
        }
    }
}
