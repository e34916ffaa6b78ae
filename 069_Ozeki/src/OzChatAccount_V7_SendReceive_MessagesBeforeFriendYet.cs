/*
 * Keeps a per-friend queue of messages sent before a friendship exists, keyed by the friend's ID
 * and held only in memory. The queue is drained when a friend's availability updates or when a new
 * friendship is created.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    /*
     * store pending PDU
     * if friends exists, send PDU
     * else, send friendship request, stor pdu
     * when friendship established, retrieve pdu and send.
     */
    partial class OzChatAccount
    {
        /// <summary>
        /// Created on first store; each list keeps its messages in send order.
        /// </summary>
        private Dictionary<string, List<OzMessage>> storedForLater;

        private void sendStoredMessagesToFriend(OzFriend friend)
        {
            sendMessagesStoredForLaterDelivery(friend);
        }

        private void storePDUForLaterDelivery(OzFriend to, OzMessage pdu)
        {
            if (storedForLater == null)
            {
                storedForLater = new Dictionary<string, List<OzMessage>>();
            }

            string friendID = to.ID;

            if (!storedForLater.ContainsKey(friendID))
            {
                var list = new List<OzMessage>();
                list.Add(pdu);
                storedForLater.Add(friendID, list);
                return;
            }

            storedForLater[friendID].Add(pdu);
        }
      
        /// <summary>
        /// Sends only when the friend has at least one availability record; otherwise the messages
        /// stay queued. Each message goes through sendMessageToFriend, which may start a login, and
        /// the entry is removed once all have been handed on.
        /// </summary>
        private void sendMessagesStoredForLaterDelivery(OzFriend to)
        {
            if (storedForLater == null)
                return;

            string id = to.ID;
            if (!storedForLater.ContainsKey(id))
                return;

            if (OzAvailabilityManagerOfClient.Instance.FindAvailabilities(to.ConnectionID, false).Length == 0)
            {
                return;
            }

            List<OzMessage> stored = storedForLater[id];
            foreach (OzMessage pdu in stored)
            {
                sendMessageToFriend(to, pdu);
            }
            stored.Clear();
            storedForLater.Remove(id);
        }
    }
}
