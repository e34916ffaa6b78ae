/*
 * Content type whose body is just its message text. The override exists only to put the text on
 * the form, and the content view shows it as a plain label.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Plain text content; its text is the message text.
    /// </summary>
    [OzA_NiceTypeName("Text message", ShortName = "Text")]
    [OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessageMini.svg")]
    [OzA_Description("A plain text message.")]
    [DataContract(Name = "OzTextMessage", Namespace = "Ozeki")]
    public class OzTextMessage : OzContent
    {
        [OzA_Form("MessageText", Label = "Text", Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Message", Order = 10)]
        public override string MessageText
        {
            get { return base.MessageText; }
            set { base.MessageText = value; }
        }

        /// <summary>
        /// Shows a message text.
        /// </summary>
        public static OzGPC ContentGPC(string text)
        {
            // A null text gives an empty label instead of passing null on.
            return new OzGPC_Label(text ?? string.Empty);
        }

        public override OzGPC GetContentGPC()
        {
            return ContentGPC(MessageText);
        }
    }
}
