/*
 * Buffers outgoing station-to-station PDUs per remote station so they can be collected later in
 * one batch. OzLinkMessageQueueManager is a single shared instance that keeps one
 * OzLinkMessageQueue per station ID. It creates that queue on first use from either AddToQ or
 * getQAndClear. Callers enqueue with AddToQ and later drain the whole backlog with getQAndClear,
 * which returns the PDUs in arrival order and leaves the queue empty but still registered.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzPDUWithDate
    {
        public string ID;
        public object PDU;
        public System.DateTime CreateDate;

        public OzPDUWithDate(string id,object pdu,System.DateTime createDate)
        {
            ID = id;
            PDU = pdu;
            CreateDate = createDate;
        }
    }

    [OzA_NiceTypeName("LinkMessage")]
    [OzA_Icon("OzIcon_tech_support/016-antenna.svg")]
    [OzA_Description("This is a temporary queue used for outgoing messages during link setup.")]
    [DataContract(Name = "OzLinkMessage", Namespace = "Ozeki")]
    public class OzLinkMessageQueue : OzManagedItemWithName
    {
        /// <summary>
        /// Backed by the inherited ID, so the station ID is also the key the manager's indexer uses
        /// to find this queue.
        /// </summary>
        [DataMember]
        [OzA_List("Remote Station ID", Type = typeof(OzGPC_StationID), Order = -9)]
        [OzA_Details_ControlTable("Station", Section = "Connection", Type = typeof(OzGPC_StationID))]
        public string RemoteStationID
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// Locked on itself in AddToQ and getQAndClear; being a FIFO, drained PDUs come out in the
        /// order they were queued.
        /// </summary>
        Queue<OzPDU_S2S> messageQueue;

        public OzLinkMessageQueue()
        {

        }


        public OzLinkMessageQueue(string stationID)
        {
            this.RemoteStationID = stationID;
            this.messageQueue = new Queue<OzPDU_S2S>();
        }

        public void AddToQ(OzPDU_S2S pdu)
        {
            lock (messageQueue)
            {
                messageQueue.Enqueue(pdu);
            }
        }

        public OzPDU_S2S[] getQAndClear()
        {
            lock (messageQueue)
            {
                // ToArray and Clear run under one lock, so a PDU enqueued concurrently lands
                // either in this snapshot or in the next, never between the two.
                OzPDU_S2S[] r = messageQueue.ToArray();
                messageQueue.Clear();
                return r;
            }
        }

        public override string ToString()
        {
            // Example: station "s1" with three queued PDUs renders as "s1 (3)".
            return RemoteStationID + " (" + messageQueue.Count + ")";
        }
    }

    public class OzLinkMessageQueueManager : OzItemManager<OzLinkMessageQueue>
    {
        #region singleton
        private static readonly object sync = new object();
        private static OzLinkMessageQueueManager _instance = null;
        public static OzLinkMessageQueueManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // the inner one stops two threads that both saw null from creating two managers.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkMessageQueueManager();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        private OzLinkMessageQueueManager()
        {
            setDefaultItemManager();
            setupLogging();
        }


        private void setDefaultItemManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzLinkMessageQueue), this, true);
        }

        private void setupLogging()
        {
            this.M.LogSource = OzFeatureP2PTransport.Instance.LogSource;
        }

        #region OzLinkMessageQueueManager
        private OzLinkMessageQueue FindOrCreate(string stationID)
        {
            OzLinkMessageQueue q = this[stationID];

            if (q != null)
            {
                return q;
            }

            q = new OzLinkMessageQueue(stationID);
            Add(q);

            return q;
        }

        public void AddToQ(string stationID, OzPDU_S2S pdu)
        {
            // Locking the manager makes find-or-create plus enqueue one step, so two concurrent
            // calls for a new station cannot each add their own queue.
            lock (this)
            {
                OzLinkMessageQueue q = FindOrCreate(stationID);
                q.AddToQ(pdu);
            }
        }

        public OzPDU_S2S[] getQAndClear(string stationID)
        {
            // Draining an unknown station still creates and registers an empty queue and returns a
            // zero-length array.
            lock (this)
            {
                OzLinkMessageQueue q = FindOrCreate(stationID);
                return q.getQAndClear();
            }
        }

        #endregion
    }
}
