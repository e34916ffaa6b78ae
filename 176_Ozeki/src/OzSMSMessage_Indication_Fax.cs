/*
 * Fax indication SMS that takes all of its encoding from the base class. Its SetUdh adds one
 * message indication UDH element of type Fax.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Fax Indication Details", ShortName = "Fax Indication")]
    [OzA_Icon("OzSMSMessage_Indication_Fax.svg", Mini16x16 = "OzSMSMessage_Indication_FaxMini.png")]
    [DataContract(Name = "OzSMSMessage_Indication_Fax", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Set a fax indication SMS in the form below.")]
    public sealed class OzSMSMessage_Indication_Fax : OzSMSMessage_IndicationMessages
    {
        public const string MessageType = "SMS:INDICATION:FAX";

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_INDICATION_FAX; }
        }

        /// <summary>
        /// Called by the base EncodeMessageData after Action and MessageCount are set from the
        /// indication type. A Clear therefore adds the Discard action with a count of 0.
        /// </summary>
        protected override void SetUdh()
        {
            OzUDHE_MessageIndication omi = new OzUDHE_MessageIndication(this.Action, OzUDHE_MessageIndication.Type.Fax, this.MessageCount);
            UdhElements.Add(omi);
        }
    }
}
