/*
 * Declares the common base type of the voice message kinds. KnownType lists the text-to-speech,
 * MP3 and WAV subclasses so that DataContractSerializer can resolve them when an object is
 * declared as this type.
 */
using System;

namespace Ozeki
{
    using System.Runtime.Serialization;

    [KnownType(typeof(OzSMSMessage_VoIP_TextToSpeech))]
    [KnownType(typeof(OzSMSMessage_VoIP_PreRecordedVoice_MP3))]
    [KnownType(typeof(OzSMSMessage_VoIP_PreRecordedVoice_WAV))]
    [OzA_NiceTypeName("Voice message (VoIP)", ShortName = "Voice message")]
    [DataContract(Name = "OzSMSMessage_VoIP", Namespace = "Ozeki")]
    [OzA_Icon("OzSMSMessage_Indication_Voice.svg", Mini16x16 = "Message_Sound.gif")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "This message type can be used to send prerecorded voice messages or text to speech messages to phones.")]
    public class OzSMSMessage_VoIP : OzSMSMessage
    {
        /// <summary>
        /// This file name matches the one in the class's OzA_Icon attribute.
        /// </summary>
        public const String TypeIcon = "OzSMSMessage_Indication_Voice.svg";
    }
}
