/*
 * Defines three mail-client variants, for Gmail, POP3 and IMAP, and each one builds on an existing
 * e-mail client type. Each variant keeps the base powers and also attaches the chat-mail
 * forwarding power, so incoming mail can be relayed to chat contacts. The attributes give each
 * variant a display name, an icon, a description and a data-contract name for serialization. The
 * IMAP variant also filters what enters its In handling.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("GMail client")]
    [OzA_Icon("oz-emailclient-gmail.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [DataContract(Name = "OzC_ChatMail_Gmail", Namespace = "Ozeki")]
    [OzA_Description(Description = "With this option, you can download e-mail messages from Gmail periodically, and you can forward them to your Ozeki Chat Client.", DescriptionTitle = "E-mail clients", Order = 72)]
    public class OzC_ChatMail_Gmail : OzC_EmailClient_Gmail
    {
        protected override void CreatePowers()
        {
            // The base call runs first, so the parent client's powers exist before the chat
            // forwarding power is added.
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_EmailChat));

        }
    }

    [OzA_NiceTypeName("POP3 client")]
    [OzA_Icon("oz-emailclient-pop3.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [DataContract(Name = "OzC_ChatMail_POP3", Namespace = "Ozeki")]
    [OzA_Description(Description = "With this option, you can download e-mail messages from a POP3 server periodically, and you can forward them to your Ozeki Chat Client.", DescriptionTitle = "E-mail clients", Order = 72)]
    public class OzC_ChatMail_POP3 : OzC_EmailClient_POP3
    {

        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_EmailChat));
        }
    }


    [OzA_NiceTypeName("IMAP client")]
    [OzA_Icon("oz-emailclient-imap.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [DataContract(Name = "OzC_ChatMail_IMAP", Namespace = "Ozeki")]
    [OzA_Description(Description = "With this option, you can download e-mail messages from an IMAP server periodically, and you can forward them to your Ozeki Chat Client.", DescriptionTitle = "E-mail clients", Order = 72)]
    public class OzC_ChatMail_IMAP : OzC_EmailClient_IMAP
    {

        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_EmailChat));
        }

        /// <summary>
        /// System messages get Ignored before they reach the base client, so only ordinary messages
        /// go on to the base In handling.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage()) return OzProcResult.Ignored;
            return base.In(task);
        }
    }
}
