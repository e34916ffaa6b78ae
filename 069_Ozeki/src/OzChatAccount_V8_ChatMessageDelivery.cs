/*
 * Applies viewed and delivered receipts to stored conversation messages and raises events for
 * them. The pdu paths use the conversation and message IDs named in the receipt. The Handle
 * methods rebuild the conversation ID from the message's two ends and resolve the original message
 * through findStoredMessage.
 */
using System;
using Ozeki;

namespace Ozeki
{
    public partial class OzChatAccount
    {
        /// <summary>
        /// An unknown conversation only logs a warning. The viewer's connection is stored without
        /// its station part, and the event receives the raw pdu.
        /// </summary>
        internal void processFromUser_ChatMessage_Viewed(OzPDU_U2U_ChatMessage_Viewed pdu)
        {
            if (!OzConversationManagerLocal.Instance.ContainsKey(pdu.ConversationID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received. Could not find matching conversation. " + pdu.ConversationID);
                return;
            }

            OzConversation c = OzConversationManagerLocal.Instance[pdu.ConversationID];
            if (c == null)
                return;
            
            string id = pdu.MessageID;

            OzViewReport v = new OzViewReport();
            v.ViewedByConnection = CyneTraStrings.GetUsernameAndDomainWithoutStation(pdu.ViewedByConnection);
            v.ViewedByStation = pdu.ViewedByStation;
            v.ViewedByAddress = pdu.ViewedByAddress;
            v.DateTimeOfView = pdu.GetViewedDate();
            c.HandleViewReport(id, v);

            callOnChatMessageViewedBy(pdu);
        }

        /// <summary>
        /// Returns false with a reason when the conversation or the original message cannot be
        /// found. The report is recorded under the original's ID.
        /// </summary>
        public bool HandleViewReport(OzMessage message, OzViewReport viewReport, out string errorMessage)
        {
            OzFriend from = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend to = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            string conversationID = OzConversation.CreateID(from, to);

            if (!OzConversationManagerLocal.Instance.ContainsKey(conversationID))
            {
                errorMessage = "View report received, but could not find matching conversation. " + conversationID;
                return false;
            }
            OzConversation c = OzConversationManagerLocal.Instance[conversationID];

            OzMessage originalMessage = findStoredMessage(c, message);

            if (originalMessage == null)
            {
                errorMessage = "View report received, but it does not belong to any message.";
                return false;
            }
            
            c.HandleViewReport(originalMessage.ID, viewReport);

            errorMessage = null;
            return true;
        }
        
        public event EventHandler<OzEventArgs<OzPDU_U2U_ChatMessage_Viewed>> OnChatMessageViewedBy;

        private void callOnChatMessageViewedBy(OzPDU_U2U_ChatMessage_Viewed pdu)
        {
            OnChatMessageViewedBy.Raise(this, new OzEventArgs<OzPDU_U2U_ChatMessage_Viewed>(pdu));
        }

        /// <summary>
        /// Unlike the viewed path, this also requires the named message to exist in the
        /// conversation. The report is marked Delivered with the receiver details taken from the
        /// pdu.
        /// </summary>
        internal void processFromUser_ChatMessage_Received(OzPDU_U2U_ChatMessage_Received pdu)
        {
            if (!OzConversationManagerLocal.Instance.ContainsKey(pdu.ConversationID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received. Could not find matching conversation. " + pdu.ConversationID);
                return;
            }

            OzConversation c = OzConversationManagerLocal.Instance[pdu.ConversationID];

            if (!c.Messages.ContainsKey(pdu.MessageID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received. Could not find message in conversation. " + pdu.ConversationID);
                return;
            }

            OzMessage message = c.Messages[pdu.MessageID];

            OzDeliveryReport dr = new OzDeliveryReport();
            dr.DeliveryDate = pdu.GetReceivedDate();
            dr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
            dr.DeliveredToConnection = pdu.ReceivedByConnection;
            dr.DeliveredToAddress = pdu.ReceivedByAddress;
            dr.DeliveredToStation = pdu.ReceivedByStation;

            // As the view receipt above: the report goes to the conversation and message the
            // receipt names (a conversation's message names no recipient of its own to find it by).
            c.MessageReceivedByOtherParticipant(message.ID, dr);
            callOnChatMessageDelivered(message.Fork(), dr);
        }

        /// <summary>
        /// Works like HandleViewReport, but records a delivery and raises OnChatMessageDelivered
        /// with the result of Fork on the matched message.
        /// </summary>
        internal bool HandleDeliveryReport(OzMessage message, OzDeliveryReport dr, out string errorMessage)
        {
            OzFriend from = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend to = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            string conversationID = OzConversation.CreateID(from, to);

            if (!OzConversationManagerLocal.Instance.ContainsKey(conversationID))
            {
                errorMessage = "Delivery report received, but could not find matching conversation. " + conversationID;
                return false;
            }
            OzConversation c = OzConversationManagerLocal.Instance[conversationID];

            OzMessage m = findStoredMessage(c, message);
            if (m == null)
            {
                errorMessage = "Delivery report received, but it does not belong to any message.";
                return false;
            }

            c.MessageReceivedByOtherParticipant(m.ID, dr);
            callOnChatMessageDelivered(m.Fork(), dr);
            errorMessage = null;
            return true;
        }

        public event EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>> OnChatMessageDelivered;
        private void callOnChatMessageDelivered(OzMessage msg, OzDeliveryReport dr)
        {
            OnChatMessageDelivered.Raise(this, new OzEventArgs<OzMessage, OzDeliveryReport>(msg, dr));
        }
    }
}
