using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Tracks a data PDU together with the IDs of the segments it was split into.
    /// </summary>
    internal class OzOutstandingPDUS2SSegments
    {
        public OzPDU_S2S_Data Pdu;
        public List<string> Segments;
        public OzOutstandingPDUS2SSegments(OzPDU_S2S_Data pdu, List<OzPDU_S2S> segments)
        {
            Pdu = pdu;
            Segments = new List<string>();
            foreach(var segment in segments)
            {
                Segments.Add(segment.ID);
            }
        }
    }

    public class OzDeliveryQueue : OzItemManager<OzDeliveryQueueItem>
    {
        #region Public methods

        /// <summary>
        /// The item is built here, but AddToQ may still drop it when the PDU is not a queued type.
        /// </summary>
        public virtual void QueueForDelivery(OzPDU_S2S pdu, string toStation, int deliveryAttempt = 0)
        {
            var item = new OzDeliveryQueueItem()
            {
                PDU = pdu,
                ThroughStationID = toStation,
                DeliveryAttempt = deliveryAttempt,
            };
            AddToQ(item);
        }

        protected virtual void AddToQ(OzDeliveryQueueItem task)
        {
            // Non-queued types are dropped silently, with no log entry or error.
            if (!IsQueuedType(task.PDU))
            {
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Information, "Added. To: " + task.ThroughStationID + ", PDU: " + task.PDU.ID);
            Add(task);
        }

        /// <summary>
        /// Remove an item from the queue. On success it returns true, as well as the PDU stored in the deliveryQueue.
        /// If item doesn't exist, returns false.
        /// </summary>
        /// <param name="pduID">The ID of the PDU to delete from the Queue</param>
        /// <param name="pdu">If successful, this value contains the PDU</param>
        /// <returns></returns>
        public bool TryRemove(string pduID, out OzPDU_S2S pdu)
        {
            var query = this.Select().Where(x => x.PDU.ID == pduID).Query();
            if (query.Count == 0)
            {
                pdu = null;
                return false;
            }

            pdu = query[0].PDU;
            // Removes every item with this ID, but returns the PDU of the first match only.
            base.Remove(query, true);
            return true;
        }

        public static bool IsQueuedType(OzPDU_S2S pdu)
        {
            // The null marker PDU is a data PDU, so it has to be excluded before the general data
            // check below.
            if (IsNullPDU(pdu))
            {
                return false;
            }

            if (pdu is OzPDU_S2S_Data)
            {   // Delivery request
                return true;
            }

            if (pdu is OzPDU_S2S_DataForwarded)
            {   // Data is not yet transferred STN to STN
                return true;
            }

            if (pdu is OzPDU_S2S_DataStored)
            {   // Data forwarded successfully: STN to STN
                return true;
            }

            if (pdu is OzPDU_S2S_DataRejected)
            {   // Data forwarding failed: STN to STN
                return true;
            }

            return false;
        }

        public static bool IsNullPDU(OzPDU_S2S pdu)
        {
            if (!(pdu is OzPDU_S2S_Data))
            {
                return false;
            }

            var dataPdu = pdu as OzPDU_S2S_Data;
            if (dataPdu.Data == "OzPDU_U2U_Null")
            {
                return true;
            }

            return false;
        }

        #endregion Public methods
    }
}
