/*
 * Event payload listing what changed in one conversation for one user: new and updated messages,
 * and messages paired with their view or delivery reports. The lists start empty so producers only
 * append. IsEmpty tells callers whether anything is worth reporting.
 */
using System;
using System.Collections.Generic;


namespace Ozeki
{
    public class OzChatConversationUpdateResult : EventArgs
    {
        public OzChatUser User;
        public OzChatConversation Conversation;
        public List<OzMessage> NewMessages = new List<OzMessage>();
        public List<OzMessage> UpdatedMessages = new List<OzMessage>();
        /// <summary>
        /// Each entry pairs a message with the report that marked it viewed.
        /// </summary>
        public List<KeyValuePair<OzMessage, OzViewReport>> ViewedMessages = new List<KeyValuePair<OzMessage, OzViewReport>>();
        public List<KeyValuePair<OzMessage, OzDeliveryReport>> DeliveredMessages = new List<KeyValuePair<OzMessage, OzDeliveryReport>>();

        public OzChatConversationUpdateResult(OzChatUser user, OzChatConversation conversation)
        {
            User = user;
            Conversation = conversation;
        }

        public bool IsEmpty()
        {
            // True only when all four lists are empty; User and Conversation are not checked.
            if (DeliveredMessages.Count > 0) return false;
            if (ViewedMessages.Count > 0) return false;
            if (UpdatedMessages.Count > 0) return false;
            if (NewMessages.Count > 0) return false;

            return true;
        }

        public override string ToString()
        {
            // Needs a non-null Conversation; the updated-message count is not shown.
            return "Conversation (" + Conversation.ConversationID +") updated. New: " + NewMessages.Count.ToString() + "; Delivered: " + DeliveredMessages.Count.ToString() + "; Viewed:" + ViewedMessages.Count.ToString();
        }
    }
}
