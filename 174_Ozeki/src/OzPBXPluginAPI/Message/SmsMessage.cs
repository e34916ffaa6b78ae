using Ozeki.PBX;
using Ozeki.VoIP;

namespace OzPBXPluginAPI.Message.SMS
{
    /// <summary>
    /// An SMS passing through the PBX: the message (ID, sender, text) with the number it is sent to.
    /// </summary>
    public class SmsMessage : Ozeki.VoIP.Message
    {
        public SmsMessage(IExtensionBase source, string sender, string recipient, string content)
            : base(source, sender, content)
        {
            Recipient = recipient;
            MessageType = MessageTypes.SMS;
        }

        public string Recipient { get; private set; }
    }
}
