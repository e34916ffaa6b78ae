/*
 * Voicemail indication SMS that takes all of its encoding from the base class. Its SetUdh adds one
 * message indication UDH element of type Voice.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Voice Indication Details", ShortName = "Voice Indication")]
    [OzA_Icon("OzSMSMessage_Indication_Voice.svg", Mini16x16 = "OzSMSMessage_Indication_VoiceMini.png")]
    [DataContract(Name = "OzSMSMessage_Indication_Voice", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Set a voicemail indication SMS in the form below.")]
    public sealed class OzSMSMessage_Indication_Voice : OzSMSMessage_IndicationMessages
    {
        public const string MessageType = "SMS:INDICATION:VOICEMAIL";

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_INDICATION_VOICEMAIL; }
        }

        /// <summary>
        /// Called by the base EncodeMessageData after Action and MessageCount are set from the
        /// indication type. A Clear therefore adds the Discard action with a count of 0.
        /// </summary>
        protected override void SetUdh()
        {
            OzUDHE_MessageIndication omi = new OzUDHE_MessageIndication(this.Action, OzUDHE_MessageIndication.Type.Voice, this.MessageCount);
            UdhElements.Add(omi);
        }
    }
}
