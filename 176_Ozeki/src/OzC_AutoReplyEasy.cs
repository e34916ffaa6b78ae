using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Class <c>OzC_AutoReplyEasy</c> represents an easy autoreply connection.
    /// </summary>
    /// <remarks>
    /// It replies to each incoming message with the configured reply text.
    /// </remarks>
    [OzA_NiceTypeName("Autoreply easy")]
    [OzA_Icon("ReplyEnvelope_TypeIcon.svg", Mini16x16 = "ReplyEnvelope_top_menu.svg")]
    [OzA_Description(
        Description = "The Autoreply easy service allows you to reply to an incoming message. It can be used to provide content based on SMS requests. For example you can return a URL with a downloadable App.",
        Order = 81,
        DescriptionTitle = "Incoming SMS message processing and autoresponding services")]
    [OzA_FormHeader(
        DescriptionTitle = "Autoreply easy user",
        DescriptionLabel = "The Autoreply easy service allows you to reply to an incoming message. It can be used to provide content based on SMS requests. For example you can return a URL with a downloadable App.")]
    [DataContract(Name = "OzC_AutoReplyEasy", Namespace = "Ozeki")]
    public class OzC_AutoReplyEasy : OzC_AutoReplyBase
    {
        private const string ShortDesc = "The Autoreply easy service allows you to reply to an incoming message. It can be used to provide content based on SMS requests. For example you can return a URL with a downloadable App.";
        private const string DescTitle = "Autoreply easy user";

        /// <summary>
        /// Connection mode of the <see cref="OzC_AutoReplyEasy"/>
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.NAT;
            }
        }

        /// <summary>
        /// Getter of the <see cref="OzConf_C_AutoReplyEasy"/>
        /// </summary>
        public OzConf_C_AutoReplyEasy ConfigOfAutoReplyEasy
        {
            get
            {
                return (Config as OzConf_C_AutoReplyEasy);
            }
        }

        /// <summary>
        /// Creates the default config of this connection.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_AutoReplyEasy();
        }

        /// <summary>
        /// Connects the AutoReplyEasy
        /// </summary>
        protected override void PerformConnect()
        {
            // A blank reply text is rejected here, so In never runs with an empty template; the
            // connection reports itself disconnected instead.
            if (string.IsNullOrWhiteSpace(ConfigOfAutoReplyEasy.AutoReplyScript))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Reply message is empty!");
                CallOnDisconnected();
                return;
            }

            CallOnConnected();
        }

        /// <summary>
        /// Disconnects the AutoReplyEasy
        /// </summary>
        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        /// <summary>
        /// Handles an incoming message by sending the auto reply.
        /// </summary>
        /// <param name="task">The delivery task of the incoming message.</param>
        /// <returns>The result of the processing.</returns>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages get no reply and still count as processed, so they are not retried
            // or reported as failed.
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.Success;
            }

            SendAutoReplyMessage(task.Message);
            return OzProcResult.Success;
        }

        /// <summary>
        /// Sends the reply to the sender of the message.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        protected virtual void SendAutoReplyMessage(OzMessage message)
        {
            if (message == null)
            {
                return;
            }

            // The reply is routed back through the connection the message arrived on, unless the
            // routing table is in use.
            string originalSender = message.FromConnection;
            string toAddress = message.FromAddress;
            string replyText = createReplyText(message);
            sendReplyMessage(originalSender, toAddress, replyText);
        }

        /// <summary>
        /// The placeholders are replaced in this order, so a "$SENDER" or "$RECEIVER" inside the
        /// incoming text is substituted again. For example, the text "hi $SENDER" with template
        /// "$MSG" from +361 gives "hi +361". A null text or address throws here.
        /// </summary>
        private string createReplyText(OzMessage message)
        {
            string messageText = message.Text;
            string sender = message.FromAddress;
            string receiver = message.ToAddress;
            return ConfigOfAutoReplyEasy.AutoReplyScript
                .Replace("$MSG", messageText)
                .Replace("$SENDER", sender)
                .Replace("$RECEIVER", receiver);
        }

        /// <summary>
        /// Sends a reply message.
        /// </summary>
        /// <param name="originalSender">The connection the original message came from.</param>
        /// <param name="toAddress">The recipient of the reply.</param>
        /// <param name="messageText">The text of the reply.</param>
        protected void sendReplyMessage(string originalSender, string toAddress, string messageText)
        {
            OzMessage message = createMessage(originalSender, toAddress, messageText);
            if (message == null)
            {
                return;
            }

            Msg.Out(message);
        }

        /// <summary>
        /// Creates a reply message.
        /// </summary>
        /// <param name="originalSender">The connection the original message came from.</param>
        /// <param name="toAddress">The recipient of the reply.</param>
        /// <param name="messageText">The text of the reply.</param>
        /// <returns>The created message, or null if the recipient or the text is empty.</returns>
        protected OzMessage createMessage(string originalSender, string toAddress, string messageText)
        {
            // A reply with no recipient or no text is dropped without logging; sendReplyMessage
            // treats null as nothing to send.
            if (string.IsNullOrEmpty(toAddress) || string.IsNullOrEmpty(messageText))
            {
                return null;
            }

            OzMessage message = new OzMessage();
            // A blank SenderAddress falls back to this connection's ID as the sender address.
            if (!string.IsNullOrWhiteSpace(ConfigOfAutoReplyEasy?.SenderAddress))
            {
                message.FromAddress = ConfigOfAutoReplyEasy.SenderAddress;
            }
            else
            {
                message.FromAddress = ID;
            }

            message.FromConnection = ID;
            // When the routing table is used, ToConnection stays unset so routing picks the
            // outgoing connection.
            if (ConfigOfAutoReplyEasy?.UseRoutingTable != true)
            {
                message.ToConnection = originalSender;
            }

            message.ToAddress = toAddress;
            // Turns literal backslash sequences typed in the configuration into real line breaks.
            // For example, the four characters "a\nb" become "a", a newline and "b".
            message.Text = messageText.Replace("\\r", "\r").Replace("\\n", "\n");
            return message;
        }
    }
}
