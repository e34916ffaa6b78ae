/*
 * E-mail indication SMS that takes all of its encoding from the base class. Its SetUdh adds one
 * message indication UDH element of type Email.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("E-Mail Indication Details", ShortName = "E-mail Indication")]
    [OzA_Icon("OzSMSMessage_Indication_Email.svg", Mini16x16 = "OzSMSMessage_Indication_EmailMini.png")]
    [DataContract(Name = "OzSMSMessage_Indication_Email", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Set an e-mail indication SMS in the form below.")]
    public sealed class OzSMSMessage_Indication_Email : OzSMSMessage_IndicationMessages
    {
        public const string MessageType = "SMS:INDICATION:EMAIL";

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_INDICATION_EMAIL; }
        }

        /// <summary>
        /// Called by the base EncodeMessageData after Action and MessageCount are set from the
        /// indication type. A Clear therefore adds the Discard action with a count of 0.
        /// </summary>
        protected override void SetUdh()
        {
            OzUDHE_MessageIndication omi = new OzUDHE_MessageIndication(this.Action, OzUDHE_MessageIndication.Type.Email, this.MessageCount);
            UdhElements.Add(omi);
        }
    }
}
