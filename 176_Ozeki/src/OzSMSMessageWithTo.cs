/*
 * Extends the text-message model with a recipient field for forms. The To value is validated as an
 * SMS recipient, edited with a phone-number editor and shown as a phone-number label in lists.
 * ToTags adds it to the base tags when it is present.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzSMSMessageWithTo", Namespace = "Ozeki")]
    [OzA_FormHeader(ButtonType = OzButtonSet.None, DescriptionLabel = "Please create an SMS message by providing the recipient and the message text.")]
    public class OzSMSMessageWithTo : OzSMSMessage_TextMessage
    {
        [DataMember]
        [OzA_Validator(typeof(OzValidator_SMSRecipient))]
        [OzA_List("To", Type = typeof(OzGPC_Label_PhoneNumber))]
        [OzA_Form("To", Label = "To", Type = typeof(OzGPC_PhoneNumberEditor), InitParameters = new object[] { "", "+36201234567" }, Order = -2, TabPage = "General", GroupBox = "Recipient")]
        public override string To
        {
            get;
            set;
        }

        /// <summary>
        /// "To" is added only when non-empty. Dictionary.Add throws if the base tags already
        /// contain a "To" key.
        /// </summary>
        public override Dictionary<string, string> ToTags()
        {
            Dictionary<string, string> tags = base.ToTags();

            if (!string.IsNullOrEmpty(To))
            {
                tags.Add("To", To);
            }

            return tags;
        }
    }
}
