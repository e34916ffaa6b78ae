/*
 * Queues the messages the relay holds for one station as encoded text, in arrival order. storePDU
 * appends an entry and retrieveEnvelopes empties the queue; after each change the queue manager is
 * told to update the item, so the stored copy follows the change.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The messages the relay keeps for one station (ID = station ID) until the station registers:
    /// the encoded PDUs in arrival order. retrieveEnvelopes hands them over and empties the queue.
    /// </summary>
    [OzA_NiceTypeName("Store and forward queue")]
    [DataContract(Name = "OzStoreAndForwardQueue", Namespace = "Ozeki")]
    public class OzStoreAndForwardQueue : OzManagedItem
    {
        [DataMember]
        private List<string> _envelopes = new List<string>();

        public OzStoreAndForwardQueue()
        {
        }

        public OzStoreAndForwardQueue(string stationID)
        {
            ID = stationID;
        }

        [OzA_List("Station")]
        public string StationID
        {
            get { return ID; }
        }

        [OzA_List("Messages")]
        public int Count
        {
            get { lock (envelopes) { return envelopes.Count; } }
        }

        private List<string> envelopes
        {
            // Deserialization skips field initializers, so a null list is replaced by an empty one
            // before it is used or locked.
            get { return _envelopes ?? (_envelopes = new List<string>()); }
        }

        public void storePDU(OzPDU_U2U_ChatMessage_Store pdu)
        {
            lock (envelopes)
            {
                // The PDU is kept as its encoded string, which is serialized with the queue, and
                // is decoded again on retrieval.
                envelopes.Add(pdu.Encode());
            }
            // Called after the lock is released, so the manager stores the queue with the new
            // entry.
            OzStoreAndForwardQueueManager.Instance.UpdateItem(this);
        }

        public List<OzPDU_U2U_ChatMessage_Store> retrieveEnvelopes()
        {
            var ret = new List<OzPDU_U2U_ChatMessage_Store>();
            lock (envelopes)
            {
                foreach (string envelope in envelopes)
                {
                    string errorMessage;
                    // An entry that fails to decode, or decodes to another PDU type, yields null
                    // from the cast and is left out.
                    var pdu = OzPDU_U2U.Decode(envelope, out errorMessage) as OzPDU_U2U_ChatMessage_Store;
                    if (pdu != null) ret.Add(pdu);
                }
                // The whole queue is cleared, including entries that were left out, so each stored
                // message is handed over at most once.
                envelopes.Clear();
            }
            OzStoreAndForwardQueueManager.Instance.UpdateItem(this);
            return ret;
        }
    }
}
