/*
 * Handles delivery status for sent chat messages. Receipts and viewed notices are passed to the
 * chat network. Submit reports are matched to the stored original message through the conversation
 * ID and findStoredMessage, then recorded with MessageSubmitted.
 */
using System;
using Ozeki;
namespace Ozeki
{
    partial class OzChatAccount
    {
        public void NotifySenderAboutReceivedStatus(OzMessage message)
        {
            OzFeatureP2P.ChatNetwork.NotifySenderAboutReceivedStatus(this, message);
        }

        public void NotifySenderAboutViewedStatus(string conversationID, OzMessage message, OzFriend viewedByFriend)
        {
            OzFeatureP2P.ChatNetwork.NotifySenderAboutViewedStatus(this, message, viewedByFriend);
        }

        public void NotifySenderAboutViewedConversation(OzConversation conversation)
        {
            string errorMessage;
            OzFeatureP2P.ChatNetwork.NotifySenderAboutViewedConversation(this, conversation, out errorMessage);
        }

        /// <summary>
        /// Handles only pdus whose Command equals the fixed identifier; those are cast to a chat
        /// message pdu and passed on.
        /// </summary>
        public void OnSubmitResultReceived(OzPDU_U2U pdu, OzSubmitReport submitReport)
        {
            if (pdu.Command == "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4")
            {
                OnChatMessageSubmitReportReceived((OzPDU_U2U_ChatMessage)pdu, submitReport);
                return;
            }
        }

        public void OnDeliveryReportReceived(OzPDU_U2U pdu, OzDeliveryReport submitReport)
        {
            if (pdu.Command == "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4")
            {
                return;
            }
        }

        public void OnProgressReportReceived(OzPDU_U2U pdu, OzProgressReport submitReport)
        {
            if (pdu.Command == "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4")
            {
                return;
            }
        }

        /// <summary>
        /// Records only Submitted reports for pdus that isChatMessage accepts. The conversation ID
        /// is read from the message's Conversation tag.
        /// </summary>
        private void OnChatMessageSubmitReportReceived(OzPDU_U2U_ChatMessage pdu, OzSubmitReport submitReport)
        {
            if (submitReport.SubmitStatus != OzSubmitReport.SubmitStatusType.Submitted)
                return;

            if (!isChatMessage(pdu))
                return;

            OzMessage message = pdu.ToMessage();

            string conversationID = message.Tags.GetTag("Conversation");
        
            OnChatMessageSubmitReportReceived(conversationID, message, submitReport);
        }

        /// <summary>
        /// Builds the two friends with the message's To and From ends swapped, then derives the
        /// conversation ID from them.
        /// </summary>
        public void HandleSubmitReportReceived(OzMessage message, OzSubmitReport submitReport)
        {
            OzFriend from = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend to = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            string conversationID = OzConversation.CreateID(from, to);

            OnChatMessageSubmitReportReceived(conversationID, message, submitReport);
        }

        /// <summary>
        /// An empty ID, an unknown conversation or an unmatched message ends the handling, with a
        /// warning for the last two. The report is recorded under the ID of the matched original,
        /// which can differ from the reported message's ID after a modification.
        /// </summary>
        public void OnChatMessageSubmitReportReceived(string conversationID, OzMessage message, OzSubmitReport submitReport)
        {
            if (string.IsNullOrEmpty(conversationID))
                return;

            if (!OzConversationManagerLocal.Instance.ContainsKey(conversationID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Submit report received. Could not find matching conversation. " + conversationID);
                return;
            }

            OzConversation c = OzConversationManagerLocal.Instance[conversationID];
            if (c == null)
                return;

            OzMessage origMessage = findStoredMessage(c, message);
            if (origMessage == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Submit report received, but it does not belong to any message.");
                return;
            }
            
            c.MessageSubmitted(origMessage.ID, submitReport);
        }

        /// <summary>
        /// Plain text without the system prefix counts as a chat message, and null text does not.
        /// System messages count only when their text contains one of the listed command words
        /// anywhere. Because UNHIGHLIGHT contains HIGHLIGHT, the first test already accepts it.
        /// Example: a system TYPING message returns false.
        /// </summary>
        private bool isChatMessage(OzPDU_U2U_ChatMessage pdu)
        {
            if (pdu.Text == null)
                return false;

            if (!pdu.Text.StartsWith("[OZEKI SYSTEM MESSAGE]"))
                return true;

            if (pdu.Text.Contains("HIGHLIGHT"))
                return true;

            if (pdu.Text.Contains("UNHIGHLIGHT"))
                return true;

            if (pdu.Text.Contains("MODIFY"))
                return true;

            if (pdu.Text.Contains("DELETE"))
                return true;

            if (pdu.Text.Contains("FILE_MESSAGE"))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the MSGID parameter of a decodable system message, and otherwise the message's
        /// own ID.
        /// </summary>
        private string getMessageId(OzMessage message)
        {
            if (message.IsSystemMessage())
            {
                var sysmsg = OzMessageSystem.Decode(message);
                if (sysmsg != null)
                {
                    string msgid;
                    if (sysmsg.Params.TryGetValue("MSGID", out msgid))
                        return msgid;
                }
            }
            return message.ID;
        }
    }
}
