/*
 * Runs an echo chat bot: every text message delivered to it is logged and sent back unchanged to
 * the connection, address and station it came from. CreatePowers adds the event log power, caches
 * the account power and, when an account exists, hooks delivery and viewed events whose handlers
 * only log. DisposePowers unhooks the same handlers, so it must run against the same account.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Chat echo", ShortName = "Echo")]
    [OzA_Description("Create an echo user to test chat functionality. This is a smiple service, that sends back every text it receives.",
                     DescriptionTitle = "Simple services", Order = 300)]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_social_media/009-dating.svg")]
    [DataContract(Name = "OzChatEcho", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Chat guest", DescriptionLabel = "Setup the echo user to chat with yourself for testing.")]
    public class OzChatEcho : OzChatBot
    {
        /// <summary>
        /// Cached in CreatePowers and used by In, DisposePowers and both handlers to reach the chat
        /// account.
        /// </summary>
        OzPowerAccount powerAccount;

        protected override void CreatePowers()
        {
            this.CreatePower(typeof(OzPowerEventLog));
            powerAccount = this.PowerHost.GetPower<OzPowerAccount>();
            // The form's blank echo has no account power yet, and an unnamed or localhost echo no
            // account until its conversation host sets it up at start.
            if (powerAccount?.Account == null) return;
            // The delivered event is bound to the handler named for received reports; both
            // handlers only write a WARN log line.
            powerAccount.Account.OnChatMessageDelivered += new EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>>(PowerChat_OnChatMessageReceivedBy);
            powerAccount.Account.OnChatMessageViewedBy += new EventHandler<OzEventArgs<OzPDU_U2U_ChatMessage_Viewed>>(PowerChat_OnChatMessageViewedBy);
        }

        public override void DisposePowers()
        {
            if (powerAccount?.Account == null) return;
            // A fresh delegate removes the earlier one because delegates compare equal by target
            // and method.
            powerAccount.Account.OnChatMessageDelivered -= new EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>>(PowerChat_OnChatMessageReceivedBy);
            powerAccount.Account.OnChatMessageViewedBy -= new EventHandler<OzEventArgs<OzPDU_U2U_ChatMessage_Viewed>>(PowerChat_OnChatMessageViewedBy);
        }

        void PowerChat_OnChatMessageViewedBy(object sender, OzEventArgs<OzPDU_U2U_ChatMessage_Viewed> e)
        {
            OzLogger.Log(LogSource, LogLevel.WARN, "Viewed: ", e.Item.ToString());
        }

        /// <summary>
        /// Logs the delivery report, which the event carries as its second item.
        /// </summary>
        void PowerChat_OnChatMessageReceivedBy(object sender, OzEventArgs<OzMessage, OzDeliveryReport> e)
        {
            OzLogger.Log(LogSource, LogLevel.WARN, "Received: ", e.Item2.ToString());
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // The reply address is rebuilt from the incoming message's origin fields, so the text
            // returns to the exact station that sent it.
            OzFriend friend = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);

            OzLogger.Log(LogSource, LogLevel.WARN, "==>", friend.ToString() + ":" + task.Message.Text);

            OzLogger.Log(LogSource, LogLevel.WARN, "<==", friend.ToString() + ":" + task.Message.Text);
            powerAccount.Account.SendChatMessage(friend, task.Message.Text, null, null);

            // Done tells the caller the message was consumed, whatever its text was.
            return OzProcResult.Done;
        }
    }
}
