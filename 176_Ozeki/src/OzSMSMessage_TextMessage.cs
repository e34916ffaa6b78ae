using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A plain text SMS.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_TextMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Text message", ShortName = "Text")]
    [OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessage_TextMessageMini.png")]
    [OzA_Description("A plain text SMS message.")]
    public class OzSMSMessage_TextMessage : OzSMSMessage_Text
    {
        [DataMember]
        [OzA_Form("MessageText", Label = "Text", Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Message", Order = 10)]
        public override string MessageText { get; set; }

        public OzSMSMessage_TextMessage()
        {
        }

        public OzSMSMessage_TextMessage(string text) : this()
        {
            MessageText = text;
        }

        protected override string ConvertToMessageText()
        {
            return MessageText;
        }

        /// <summary>
        /// A text message has no tags of its own; subclasses add theirs (e.g. the recipient).
        /// </summary>
        public override Dictionary<string, string> ToTags()
        {
            return new Dictionary<string, string>();
        }
    }
}
