/*
 * Holds S2S PDUs in per-remote-station queues (st.Q) for later delivery when they cannot go out at
 * once. QueueForDelivery screens a PDU by type, store-and-forward validity, attempt count and
 * duplicate ID before adding it to the target station's queue. When a link to a station is
 * established (after a 3 second delay) or a transport link becomes free, up to 100 of that
 * station's oldest items are handed to the immediate delivery queue. Expired items are dropped,
 * and OnP2PDataSendFailed reports them both during those moves and during a cleanup that runs at
 * most once a minute. The singleton constructor sets up logging, cleanup and event subscriptions,
 * and SafeDispose detaches the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzDeliveryQueueStoreAndForward : OzManagedItem
    {
        // -------------- BOOT ------------------------
        public OzLogSource[] LogSources;
        /// <summary>
        /// LogSources is filled here so that every later log call writes both to this queue's own
        /// file and to the S2S feature's source.
        /// </summary>
        private void setupLogging()
        {
            M.LogSource = OzLogSource.Create("P2P delivery queue sf");
            OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine("P2P", "P2P delivery queue sf"));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
            OzLogger.Log(M.LogSource, LogLevel.Information, "----------- Delivery Q SF BOOT -----------");

            LogSources = new OzLogSource[]
            {
                M.LogSource,
                OzFeatureP2PS2S.Instance.LogSource,
            };
        }
        #region Cleanup

        private DateTime lastCleanup;
        private object cleanupLock;
        protected void setupCleanup()
        {
            // Set a day back so the first DoCleanup clears the 60 second check and runs at once.
            lastCleanup = OzDateTime.Now.AddDays(-1);
            cleanupLock = new object();

            // Runs the first cleanup as a background job right after construction.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzDeliveryQueueStoreAndForward/CleanupOnStartup" , DoCleanup);
        }

        /// <summary>
        /// For example, with lastCleanup at 10:00:00, a call at 10:00:45 (45 s) returns, while a
        /// call at 10:01:05 (65 s) goes on to clean.
        /// </summary>
        public void DoCleanup()
        {
            var now = OzDateTime.Now;
            if ((now - lastCleanup).TotalSeconds < 60)
            {   // never mind if we did a cleanup in the last minute
                return;
            }

            // The repeated check inside the lock stops two callers that both passed the outer
            // check from cleaning twice.
            lock (cleanupLock)
            {
                if ((now - lastCleanup).TotalSeconds < 60)
                {   // never mind if we did a cleanup in the last minute
                    return;
                }
                // Stamped before the cleanup starts, so calls made during a long cleanup already
                // return early.
                lastCleanup = now;
            }

            performCleanupOfQueues();
        }

        private void performCleanupOfQueues()
        {
            // Cleans the queue of every remote station known to the station manager.
            var remoteStations = OzP2PRemoteStationManager.Instance.Select().Query();
            foreach (var st in remoteStations)
            {
                performCleanup(st);
            }
        }

        private void performCleanup(OzP2PRemoteStation st)
        {
            OzLogger.Log(LogSources, LogLevel.Debug, "[OzDeliveryQueueSf] Cleanup started.");

            var outdatedTasks = st.Q.Select().Where(task => !task.IsValid()).Query();
            foreach (var task in outdatedTasks)
            {
                if (!task.IsValid())
                {
                    RemoveExpiredTask(st, task, "The validity period has expired");
                }
            }
        }

        /// <summary>
        /// Subscribers hear about the failure first, and only then is the item taken out of the
        /// station's queue. Both expiry and ResetQueue go through here.
        /// </summary>
        protected void RemoveExpiredTask(OzP2PRemoteStation st, OzDeliveryQueueItem task, string errorMessage)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueSf] Removing PDU from queue because " + errorMessage
                + ". (To: " + task.ThroughStationID + ", PDU: " + task.PDU.ID);

            CallOnP2PDataSendFailed(task.ThroughStationID, task.PDU, errorMessage);

            st.Q.Remove(task);
        }

        #endregion Cleanup
        #region Events

        public event EventHandler<OzP2PDataTransmitArgs> OnP2PDataSendFailed;
        protected void CallOnP2PDataSendFailed(string toStationID, OzPDU_S2S data, string errorMessage)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueSf] PDU delivery failure reported to upper layer. (To: " + toStationID
                + " PDU: " + data.ID + ")");

            // The event arguments carry the target station, the PDU and the reason, so handlers
            // can tell which message failed and why.
            var e = new OzP2PDataTransmitArgs(toStationID, data, errorMessage);
            OnP2PDataSendFailed.Raise(this, e);
        }

        private void subscribeForLinkEstablishedEvents()
        {
            // Both subscriptions depend on S2S_LinkAvailability alone; when it is null, neither
            // handler is attached and link events never move queued items.
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null)
                return;

            OzFeatureP2PS2S.S2S_Transport.OnLinkFree += S2S_Transport_OnConnectionFree;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished += S2S_LinkAvailability_OnLinkEstablished;
        }

        private void unsubscribeFromLinkEstablishedEvents()
        {
            // Uses the same null check as subscribing, so the same pair of handlers is detached.
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null)
                return;

            OzFeatureP2PS2S.S2S_Transport.OnLinkFree -= S2S_Transport_OnConnectionFree;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished -= S2S_LinkAvailability_OnLinkEstablished;
        }

        private void S2S_LinkAvailability_OnLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
        {
            // The move is scheduled 3 seconds after the link comes up, on the background thread,
            // and is not run inside the event.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzDeliveryQueueStoreAndForward/S2S_LinkAvailability_OnLinkEstablished", () => 
                moveMessageToImmediateDeliveryQueue(e.StationID),
                OzDateTime.Now.AddSeconds(3));
        }

        private void S2S_Transport_OnConnectionFree(object sender, OzEventArgs<OzP2PLink> e)
        {
            // A free-link event without a link has no station to flush, so it is ignored.
            if (e.Item == null)
            {
                return;
            }

            moveMessageToImmediateDeliveryQueue(e.Item.RemoteStationID);
        }

        private void moveMessageToImmediateDeliveryQueue(string stationID)
        {
            // Looks up an existing station only; an unknown ID leaves nothing to move.
            var st = OzP2PRemoteStationManager.Instance.FindStation(stationID);
            if (st == null)
                return;

            // Oldest first by CreateDate, so earlier messages are handed over first.
            var orderedMessages = st.Q.Select().Query().OrderBy(o => o.CreateDate).ToList();
            if (orderedMessages.Count == 0)
                return;

            if (orderedMessages.Count > 100)
                orderedMessages.RemoveRange(100, orderedMessages.Count - 100);

            OzLogger.Log(LogSources, LogLevel.Debug, "[OzDeliveryQueueSf] Scheduling " + orderedMessages.Count
                + " messages for delivery. To: " + stationID);

            foreach (var task in orderedMessages)
            {
                // Expired items are reported as failed and dropped instead of being forwarded.
                if (!task.PDU.IsValid())
                {
                    RemoveExpiredTask(st, task, "The validity period has expired");
                }
                else if (OzFeatureP2PS2S.S2S_LinkAvailability != null) // if is null, will be checked by manager
                {
                    OzLogger.Log(LogSources, LogLevel.Debug, "[OzDeliveryQueueSf] Scheduling for delivery. To: "
                        + task.ThroughStationID + ", PDU: " + task.PDU.ID);

                    // The attempt count is passed on. The item leaves this queue only after it has
                    // been handed to the immediate queue, and when S2S_LinkAvailability is null
                    // valid items stay here.
                    OzDeliveryQueueImmediate.Instance.QueueForDelivery(task.PDU, task.ThroughStationID, task.DeliveryAttempt);
                    st.Q.Remove(task);
                }
            }
        }

        #endregion Events
        #region Public Methods

        public void ResetQueue(OzP2PRemoteStation remoteStation)
        {
            // Each item, oldest first, is reported as failed with the key-change reason and
            // removed, and the queue is then cleared.
            foreach (var oldTask in remoteStation.Q.Select().Query().OrderBy(o => o.CreateDate).ToList())
            {
                RemoveExpiredTask(remoteStation, oldTask, "The station's public key has changed");
            }
            remoteStation.Q.Clear();
        }

        /// <summary>
        /// The checks run in order: queued type, store-and-forward validity, attempt count,
        /// duplicate. The first that fails logs a warning, sets errorMessage and returns false;
        /// success returns true with errorMessage null. A PDU whose Data is "OzPDU_U2U_Null" fails
        /// the type check. A deliveryAttempts of 5 is accepted and 6 is refused.
        /// </summary>
        public bool QueueForDelivery(OzPDU_S2S pdu, string toStation, int deliveryAttempts, out string errorMessage)
        {
            if (!OzDeliveryQueue.IsQueuedType(pdu))
            {
                errorMessage = "Not a queued type.";
                OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueSf] Not added. " + errorMessage
                    + " From: " + pdu.FromStation + " To: " + toStation + ", PDU: " + pdu.ID);
                return false;
            }
            if (!pdu.IsValidForStoreAndForward())
            {
                errorMessage = "Won't live for more than 15 minutes. There is no point in storing it for later delivery.";
                OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueSf] Not added. " + errorMessage
                    + " From: " + pdu.FromStation + " To: " + toStation + ", PDU: " + pdu.ID);
                return false;
            }
            if (deliveryAttempts > 5)
            {
                errorMessage = "More than 5 delivery attempts.";
                OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueSf] Not added. " + errorMessage
                    + " From: " + pdu.FromStation + " To: " + toStation + ", PDU: " + pdu.ID);
                return false;
            }

            // Unlike TryRemove, this creates the station if it is not yet known, so queuing can
            // add a new remote station.
            var station = OzP2PRemoteStationManager.Instance.FindOrCreateRemoteStation(toStation);
            // Duplicates are matched by PDU ID, and only within this station's queue.
            if (isAlreadyInQueue(station, pdu))
            {
                {   // not called externally, because if this item was queued, the information would be available anyway
                    errorMessage = "This PDU is already in the Q.";
                    OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueSf] Not added. " + errorMessage
                        + " From: " + pdu.FromStation + " To: " + toStation + ", PDU: " + pdu.ID);
                    return false;
                }
            }
            // CreateDate is not set here; the item's InitLoadedOrCreated fills it in while it is
            // still MinValue.
            var item = new OzDeliveryQueueItem();
            item.PDU = pdu;
            item.ThroughStationID = toStation;
            item.DeliveryAttempt = deliveryAttempts;

            OzLogger.Log(LogSources, LogLevel.Debug, "[OzDeliveryQueueSf] Added. From: "
                + pdu.FromStation + " To: " + toStation + ", PDU: " + pdu.ID);

            station.Q.Add(item);
            errorMessage = null;
            return true;
        }

        private bool isAlreadyInQueue(OzP2PRemoteStation st, OzPDU_S2S pdu)
        {
            // Any entry with the same PDU ID counts as already queued.
            if (st.Q.Select().Where(x => x.PDU.ID == pdu.ID).Query().Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same test as OzDeliveryQueue.IsNullPDU: only a data PDU whose Data equals
        /// the null marker string counts.
        /// </summary>
        protected bool IsNullPDU(OzPDU_S2S pdu)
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

        public bool TryRemove(string toStation, string pduID, out OzPDU_S2S SentPDU)
        {
            // An unknown station returns false with a null PDU, and no station is created.
            var st = OzP2PRemoteStationManager.Instance.FindStation(toStation);
            if (st == null)
            {
                SentPDU = null;
                return false;
            }

            // The station queue removes every entry with this ID and hands back the PDU of the
            // first match.
            var result = st.Q.TryRemove(pduID, out SentPDU);
            if (result)
            {
                OzLogger.Log(LogSources, LogLevel.Debug, "[OzDeliveryQueueSf] Removed from Q. To: " + toStation + ", PDU: " + pduID);
            }
            return result;
        }

        #endregion Public methods
        #region Singleton

        private static readonly object syncStoreAndForward = new object();

        private static OzDeliveryQueueStoreAndForward _instance;

        /// <summary>
        /// Singleton instance 
        /// </summary>
        public static OzDeliveryQueueStoreAndForward Instance
        {
            get
            {
                // Double-checked locking: only the first callers take the lock, and the inner
                // check keeps it to a single instance.
                if (_instance == null)
                {
                    lock (syncStoreAndForward)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzDeliveryQueueStoreAndForward();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Singleton Operation
        /// </summary>
        private OzDeliveryQueueStoreAndForward()
        {
            // Logging must come first, because setupCleanup starts a job that logs through
            // LogSources, and the event handlers log too.
            setupLogging();
            setupCleanup();
            subscribeForLinkEstablishedEvents();
        }

        protected override void SafeDispose()
        {
            // Detaches the link handlers so the S2S objects stop calling into this disposed
            // instance.
            unsubscribeFromLinkEstablishedEvents();
            base.SafeDispose();
        }

        #endregion Singleton
    }

    /// <summary>
    /// One queued PDU together with the station it goes through, its attempt count and its state,
    /// stored by DataContract under the name OzP2PDeliveryQueueItem.
    /// </summary>
    [OzA_NiceTypeName("Queued message")]
    [OzA_Description("A queued message is waiting for delivery until a suitable P2P link becomes available.")]
    [OzA_Icon("PushNotifServiceProvider_desktop.svg")]
    [DataContract(Name = "OzP2PDeliveryQueueItem", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "This is a queued message waiting for delivery")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden)]
    public class OzDeliveryQueueItem : OzManagedItem, IOzValidItem
    {
        #region Variables
        #region Public

        [DataMember]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("Created")]
        public DateTime CreateDate { get; set; }

        public string Expires
        {
            get
            {
                // The raw ValidUntil string of the PDU, returned unparsed.
                return PDU.ValidUntil;
            }
        }

        [OzA_List("Validity")]
        public string Validity
        {
            // The span from PDU creation to expiry, rounded to whole seconds, or empty if either
            // string fails to parse. For example, created 10:00:00.4 and valid until 10:15:00.0
            // gives 899.6 s, which rounds to 900 and shows as "00:15:00".
            get
            {
                DateTime expires = new DateTime();
                if (!DateTime.TryParse(PDU.ValidUntil, out expires))
                {
                    return "";
                }

                DateTime created = new DateTime();
                if (!DateTime.TryParse(PDU.CreateDate, out created))
                {
                    return "";
                }

                TimeSpan validFor = expires - created;
                validFor = TimeSpan.FromSeconds(Math.Round(validFor.TotalSeconds));

                return validFor.ToString();
            }
        }

        [DataMember]
        [OzA_List("Through", Type = typeof(OzGPC_StationID))]
        public string ThroughStationID { get; set; }

        [OzA_List("To", Type = typeof(OzGPC_StationID))]
        public string ToStationID
        {
            get
            {
                // Null when the PDU has no ToStation, and CyneTraStrings.GetStation is not called.
                if (string.IsNullOrEmpty(PDU.ToStation))
                {
                    return null;
                }

                return CyneTraStrings.GetStation(PDU.ToStation);
            }
        }

        [DataMember]
        [OzA_List("PDU")]
        public OzPDU_S2S PDU { get; set; }

        /// <summary>
        /// Carried from queue to queue; QueueForDelivery refuses the item once this exceeds 5.
        /// </summary>
        [DataMember]
        public int DeliveryAttempt = 0;

        [DataMember]
        [OzA_List("State")]
        public OzDeliveryQueueState DeliveryQueueState { get; set; }

        #endregion Public

        #endregion Variables
        #region Public methods

        /// <summary>
        /// Validity is wholly that of the PDU, which is the test both the cleanup and the moves use
        /// to drop items.
        /// </summary>
        public bool IsValid()
        {
            return PDU.IsValid();
        }

        #endregion Public methods
        #region Protected methods

        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            // Only a still-unset date is filled, so a loaded item keeps its stored CreateDate and
            // a new one gets the current time, which the oldest-first ordering relies on.
            if (CreateDate == DateTime.MinValue)
            {
                CreateDate = OzDateTime.Now;
            }
        }

        #endregion Protected methods
    }
}
