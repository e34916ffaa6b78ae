/*
 * A singleton queue that sends server-to-server PDUs at once over the link to their
 * through-station and keeps them until they are acknowledged. When a PDU cannot go out now, it is
 * handed to the store-and-forward queue or reported as failed to the local station; this happens
 * when the station is unknown or disconnected, the link is lost, a send fails, a PDU times out or
 * a station is removed. AddToQ is the entry point: it checks the task, adds it, starts the cleanup
 * timer and calls TryToDeliver, which records each segment before passing it to the layer below.
 * The ack handlers clear those records and report the completed send.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.Ext.P2P;

namespace Ozeki
{
    /// <summary>
    /// Expanded delivery queue with timeout mechanism. If link is not available or an error occures during delivery it's removed.
    /// </summary>
    public class OzDeliveryQueueImmediate : OzDeliveryQueue
    {
        /// <summary>
        /// Set by setupLogging to this queue's own file log source plus the P2P feature's log
        /// source, so most messages go to both; null until setupLogging has run.
        /// </summary>
        public OzLogSource[] LogSources;

        /// <summary>
        /// Handle of the scheduled cleanup entry; non-null means a schedule exists, which
        /// startCleanupTimer and clearCleanupTimer use to keep at most one.
        /// </summary>
        private OzHeartBeatEntry hbeCleanup;
        /// <summary>
        /// Environment.TickCount value at the last timer-driven cleanup; starts at 0.
        /// </summary>
        private int lastCleanupTick;
        /// <summary>
        /// Re-entry guard for Cleanup, read once before taking the lock and again inside it.
        /// </summary>
        private bool cleanupInProgress;

        private void subscribeForStationRemoved()
        {
            OzP2PRemoteStationManager.Instance.OnItemDeleted += RemoteStation_OnItemDeleted;
        }
        private void unsubscribeFromStationRemoved()
        {
            OzP2PRemoteStationManager.Instance.OnItemDeleted -= RemoteStation_OnItemDeleted;
        }
        private void RemoteStation_OnItemDeleted(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            // Matches items that either pass through or are addressed to the removed station, and
            // drops them without sending any failure report from here.
            var matches = Select().Where(x => x.ThroughStationID == e.Item.StationID || x.ToStationID == e.Item.StationID).Query();
            Remove(matches, true);
        }
        /// <summary>
        /// The acked PDU may sit in this queue, in the store-and-forward queue or in both, so both
        /// are tried; if both hold it, SentPDU ends up as the store-and-forward copy. If neither
        /// holds it, SentPDU stays null and no sent notification is raised.
        /// </summary>
        public void Acked_RemoveFromQueue(string toStation, string pduID, out OzPDU_S2S SentPDU)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Ack received. To: " + toStation + ", PDU: " + pduID);
            SentPDU = null;
            bool success = false;
            if (TryRemove(pduID, out var sev))
            {
                SentPDU = sev;
                success = true;
            }
            if (OzDeliveryQueueStoreAndForward.Instance.TryRemove(toStation, pduID, out OzPDU_S2S sspdu))
            {
                SentPDU = sspdu;
                success = true;
            }

            if (!success) return;

            handleFullPduSent(toStation, SentPDU);
        }
        /// <summary>
        /// Handles the ack for one segment of a split PDU, whose group is keyed by the whole PDU's
        /// dataID. Only the last ack completes the send: with 3 segments, two acks leave Remaining
        /// 1, and the third brings it to 0, removes the group and both queue copies, and reports
        /// the whole PDU as sent. An unknown dataID, such as one whose group a failure already
        /// dropped, is ignored.
        /// </summary>
        public void Acked_RemoveFromQueue_DataPart(string toStation, string pduID, string dataID)
        {
            if (!outstandingSegments.TryGetValue(dataID, out OzOutstandingPDUS2SSegments segments)) return;
            segments.Segments.Remove(pduID);
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Part sent. Acked. To: " + toStation + ", PDU: " + dataID + ", Part: " + pduID + ", Remaining: " + segments.Segments.Count.ToString());
            if (segments.Segments.Count > 0) return;

            outstandingSegments.TryRemove(dataID, out _);
            TryRemove(dataID, out _);
            OzDeliveryQueueStoreAndForward.Instance.TryRemove(toStation, dataID, out _);

            handleFullPduSent(toStation, segments.Pdu);
        }

        private void handleFullPduSent(string StationID, OzPDU_S2S PDU)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Sent. Acked. To: " + StationID + ", PDU: " + PDU.ID);
            OzLocalStation.Instance.DeliveryQueue_OnP2PDataSent(StationID, PDU);
        }
        /// <summary>
        /// Creates a dedicated log source written to its own file under the P2P folder and kept out
        /// of syslog, then builds LogSources from it.
        /// </summary>
        private void setupLogging()
        {
            M.LogSource = OzLogSource.Create("P2P delivery queue im");
            OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P", "P2P delivery queue im"));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);

            OzLogger.Log(M.LogSource, LogLevel.Information, "----------- Delivery Q IM BOOT -----------");
            LogSources = new OzLogSource[] { M.LogSource, OzFeatureP2PS2S.Instance.LogSource };
        }

        /// <summary>
        /// Schedules cleanup every 10 seconds, but only while the queue holds items and no schedule
        /// exists yet; AddToQ calls it after Add, so Count is already at least 1.
        /// </summary>
        private void startCleanupTimer()
        {
            if (Count == 0) return;
            if (hbeCleanup != null) return;
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Cleanup enabled.");
            hbeCleanup = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzDeliveryQueueImmediate/startCleanupTimer", cleanupAfter10sec, TimeSpan.FromSeconds(10), false);
        }
        /// <summary>
        /// Unschedules only once the queue is empty, so the timer keeps running while any item
        /// remains.
        /// </summary>
        private void clearCleanupTimer()
        {
            if (Count > 0) return;
            if (hbeCleanup == null) return;
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Cleanup disabled.");
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeCleanup);
            hbeCleanup = null;
        }
        private void cleanupAfter10sec()
        {
            // Skips a run when less than 10000 ms have passed since the last one; for example,
            // last 5000 and now 12000 differ by 7000, so nothing happens. Math.Abs keeps the gap
            // positive when TickCount wraps to negative values.
            if (Math.Abs(lastCleanupTick - Environment.TickCount) < 10000) return;
            lastCleanupTick = Environment.TickCount;
            Cleanup();
        }

        /// <summary>
        /// Can run from the timer or from outside callers. The double check on cleanupInProgress
        /// plus the lock on the outstandingPDUs object let only one cleanup run at a time.
        /// Exceptions from the scan are swallowed so the timer check and the flag reset still
        /// happen.
        /// </summary>
        public void Cleanup()
        {
            if (cleanupInProgress) return;
            
            lock(outstandingPDUs)
            {
                if (cleanupInProgress) return;
                cleanupInProgress = true;

                try
                {
                    cleanupPDUlist();
                }
                catch 
                {
                }

                // Stops the timer if this cleanup emptied the queue.
                clearCleanupTimer();
                cleanupInProgress = false;
            }
        }
        /// <summary>
        /// Treats any item created more than 120 seconds ago as unacknowledged. For example, an
        /// item created at 12:00:00 is failed on a scan at 12:02:01.
        /// </summary>
        private void cleanupPDUlist()
        {
            var now = OzDateTime.UtcNow;

            foreach (var task in Select().Query())
                if (task.CreateDate.AddSeconds(120) < now)
                    cleanPDU(task);
        }

        /// <summary>
        /// Routed through the same failure handling as a network submit failure, using the item's
        /// through-station.
        /// </summary>
        private void cleanPDU(OzDeliveryQueueItem task)
        {
            handleDataSendFailed(task.ThroughStationID, task.PDU, "Timeout. No ack received");
        }

        /// <summary>
        /// Tasks that fail canQueue are dropped here.
        /// </summary>
        protected override void AddToQ(OzDeliveryQueueItem task)
        {
            if (!canQueue(task)) return;

            var parStation = OzP2PRemoteStationManager.Instance.FindStation(task.ThroughStationID);

            // A station counts as unreachable when it is unknown, or when it is disconnected with
            // no link creation under way. Queued-type PDUs go to store-and-forward in that case; a
            // station whose link is still being created keeps the task here.
            if (OzDeliveryQueue.IsQueuedType(task.PDU))
                if ((parStation == null) || ((parStation.ConnectionState == OzConnectionState.Disconnected) && !parStation.LinkCreationInProgress))
                {
                    OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Moved to store and forward." + " To: " + task.ThroughStationID + ", PDU: " + task.PDU.ID);
                    moveToStorage(task);
                    return;
                }
            // Only non-queued PDUs can reach this check with an unreachable station, because
            // queued ones have already returned above.
            if ((parStation == null) || ((parStation.ConnectionState == OzConnectionState.Disconnected) && !parStation.LinkCreationInProgress))
            {
                OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Message not sent. Station not connected."
                    + " To: " + task.ThroughStationID
                    + ", PDU: " + task.PDU.ID
                    );
                CallOnP2PDataSendFailed(task.ThroughStationID, task.PDU, "Message not sent.Station not connected.");
            }
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Added."
                        + " To: " + task.ThroughStationID
                        + ", PDU: " + task.PDU.ID
                        );
            // Add comes before startCleanupTimer, which does nothing while Count is 0.
            Add(task);
            startCleanupTimer();
            TryToDeliver(task);
        }
        
        /// <summary>
        /// Hands the PDU, through-station and attempt count to store-and-forward. If that queue
        /// refuses it, the refusal reason is logged and a failure is reported. Either way the task
        /// is removed from this queue.
        /// </summary>
        private void moveToStorage(OzDeliveryQueueItem task)
        {
            if (OzDeliveryQueueStoreAndForward.Instance.QueueForDelivery(task.PDU, task.ThroughStationID, task.DeliveryAttempt, out string reason))
                OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Stored."
                        + " To station: " + task.ThroughStationID
                        + ", PDU: " + task.PDU.ID
                        );
            else
            {
                OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Not stored. Not eligible for store and forward. "
                        + reason + " (To station: " + task.ThroughStationID
                        + ", PDU: " + task.PDU.ToString()
                        );
                CallOnP2PDataSendFailed(task.ThroughStationID, task.PDU, "Not eligible for store and forward.");
            }
            Remove(task);
        }

        /// <summary>
        /// A null PDU is dropped with only a warning and no failure report. A missing transport
        /// layer is reported against the task's final ToStationID rather than its through-station.
        /// </summary>
        private bool canQueue(OzDeliveryQueueItem task)
        {
            if (OzDeliveryQueue.IsNullPDU(task.PDU))
            {
                OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueImmediate] It is not wise to add a Null PDU to the delivery queue.");
                return false;
            }
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null)
            {
                OzLogger.Log(LogSources, LogLevel.Warning, "[OzDeliveryQueueImmediate] Failed. P2P transport layer is not enabled. Why do you want to Queue a message at this stage?");
                CallOnP2PDataSendFailed(task.ToStationID, task.PDU, "The P2P transport layer is not enabled");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The point where every failure path here reports to the local station.
        /// </summary>
        protected void CallOnP2PDataSendFailed(string toStationID, OzPDU_S2S data, string errorMessage)
        {
            OzLocalStation.Instance.DeliveryQueue_OnP2PDataSendFailed(toStationID, data, errorMessage);
        }
        /// <summary>
        /// Logs each removal before the base class handles deletion and its event.
        /// </summary>
        protected override void CallOnItemDeleted(OzDeliveryQueueItem item, bool raiseEvent = true)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[OzDeliveryQueueImmediate] Removed. To: " + item.ThroughStationID + ", PDU: " + item.PDU.ID);
            base.CallOnItemDeleted(item, raiseEvent);
        }
        /// <summary>
        /// Subscribes only if the transport layer exists when the singleton is built; otherwise
        /// link-established events never trigger redelivery.
        /// </summary>
        private void subscribeForLinkEstablishedEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished += Instance_OnP2PLinkEstablished;
        }

        private void unsubscribeFromLinkEstablihedEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished -= Instance_OnP2PLinkEstablished;
        }

        private void Instance_OnP2PLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Link established. To station: " + e.StationID);
            deliverMessagesToRemoteStation(e.StationID);
        }
        /// <summary>
        /// Resends every unexpired task routed through the newly linked station. Each resend
        /// increments DeliveryAttempt. Expired tasks are removed and reported instead.
        /// </summary>
        private void deliverMessagesToRemoteStation(string stationID)
        {
            foreach (var task in Select().Where(task => task.ThroughStationID == stationID).Query())
            {
                if (removeExpiredTask(task))
                    continue;
                if (OzFeatureP2PS2S.S2S_LinkAvailability == null) continue;
                TryToDeliver(task);
            }
        }
        /// <summary>
        /// Returns true only when the task was invalid and has been removed and reported.
        /// </summary>
        private bool removeExpiredTask(OzDeliveryQueueItem task)
        {
            if (task.IsValid()) return false;
            removeTask(task, "Expired.");
            return true;
        }
        /// <summary>
        /// Clears the outstanding records keyed by the PDU's own ID, removes the task and reports
        /// it as expired.
        /// </summary>
        private void removeTask(OzDeliveryQueueItem task, string reason)
        {
            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Removing PDU from queue. " + reason + " To: " + task.ThroughStationID + ", PDU: " + task.PDU.ID);
            outstandingPDUs.TryRemove(task.PDU.ID, out _);
            outstandingSegments.TryRemove(task.PDU.ID, out _);
            Remove(task);
            CallOnP2PDataSendFailed(task.ThroughStationID, task.PDU, "The validity period has expired");
        }

        /// <summary>
        /// A failed segment fails its whole original PDU. A PDU that is neither a data part nor a
        /// data PDU becomes null and is ignored by handleFullPduSendFailed.
        /// </summary>
        private void handleDataSendFailed(string StationID, OzPDU_S2S PDU, string reason)
        {
            if (PDU is OzPDU_S2S_DataPart)
                handlePartialPduSendFailed(StationID, PDU as OzPDU_S2S_DataPart);
            else
                handleFullPduSendFailed(StationID, PDU as OzPDU_S2S_Data, reason);
        }
        /// <summary>
        /// Forgets the outstanding records, then acts on every queue item carrying this PDU ID.
        /// Queued types move to store-and-forward; other types are reported failed and removed.
        /// When no item matches, only the log line is written.
        /// </summary>
        private void handleFullPduSendFailed(string StationID, OzPDU_S2S_Data PDU, string reason)
        {
            if (PDU == null) return;
            OzLogger.Log(LogSources, LogLevel.Error, "[OzDeliveryQueueImmediate] Send failed. " + reason + " To: " + StationID + ", PDU: " + PDU.ID);
            outstandingPDUs.TryRemove(PDU.ID, out _);
            outstandingSegments.TryRemove(PDU.ID, out _);

            // Copied to a list because moveToStorage and Remove remove items while the loop runs.
            var tasks = Select().Where(task => task.PDU.ID == PDU.ID).Query().ToList();
            if (tasks.Count == 0) return;
            foreach (var task in tasks)
                if (OzDeliveryQueue.IsQueuedType(PDU))
                {
                    OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Moving failed PDU to storage. " + reason + " To: " + StationID + ", PDU: " + PDU.ID);
                    moveToStorage(task);
                }
                else
                {
                    CallOnP2PDataSendFailed(StationID, PDU, "[OzDeliveryQueueImmediate] Removed PDU from P2P delivery queue. " + reason);
                    Remove(task);
                }
        }
        /// <summary>
        /// If the segment group is already gone, because it was fully acked or failed earlier,
        /// nothing more happens. Otherwise the group's original PDU is failed as a whole.
        /// </summary>
        private void handlePartialPduSendFailed(string StationID, OzPDU_S2S_DataPart PDU)
        {
            if (PDU == null) return;
            OzLogger.Log(LogSources, LogLevel.Error, "[OzDeliveryQueueImmediate] Part send failed. Acked. To: " + StationID + ", PDU: " + PDU.DataID + ", Part: " + PDU.ID);
            if (!outstandingSegments.TryGetValue(PDU.DataID, out OzOutstandingPDUS2SSegments segments)) return;
            handleFullPduSendFailed(StationID, segments.Pdu, "Partial PDU send failure");
        }

        /// <summary>
        /// Keyed by the whole PDU's ID; holds the original data PDU and the segments still waiting
        /// for an ack. Filled only for PDUs split into more than one segment.
        /// </summary>
        private ConcurrentDictionary<string, OzOutstandingPDUS2SSegments> outstandingSegments;
        /// <summary>
        /// Keyed by the ID of each segment passed to the layer below; its instance also serves as
        /// Cleanup's lock object.
        /// </summary>
        private ConcurrentDictionary<string, OzPDU_S2S> outstandingPDUs;
        private void createOutstandingStore()
        {
            outstandingSegments = new ConcurrentDictionary<string, OzOutstandingPDUS2SSegments>();
            outstandingPDUs = new ConcurrentDictionary<string, OzPDU_S2S>();
        }

        /// <summary>
        /// Each call counts as a new delivery attempt. AddOrUpdate replaces any entries from an
        /// earlier try, so a resend starts a fresh segment group rather than merging acks from the
        /// old one.
        /// </summary>
        public void TryToDeliver(OzDeliveryQueueItem task)
        {
            task.DeliveryAttempt++;
            var stationID = task.ThroughStationID;
            var pdu = task.PDU;
            
            var segments = OzLocalStation.Instance.SegmentIfNeccessary(pdu);
            if (segments.Count > 1)
            {
                var tgdp = new OzOutstandingPDUS2SSegments(pdu as OzPDU_S2S_Data, segments);
                outstandingSegments.AddOrUpdate(pdu.ID, tgdp, (key, oldValue) => tgdp);
            }

            foreach (var pdusegment in segments)
                outstandingPDUs.AddOrUpdate(pdusegment.ID, pdusegment, (k, ov) => pdusegment);

            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Sent to layerbelow to " + stationID + ", PDU: " + pdu.ID + ", Segmentcount: "+segments.Count.ToString());
            OzLocalStation.Instance.SendToLayerBelowSegments(stationID, segments);
        }

        /// <summary>
        /// Created on first access under a double-checked lock; the constructor loads stored items
        /// and subscribes to the events.
        /// </summary>
        public static OzDeliveryQueueImmediate Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzDeliveryQueueImmediate();
                        }
                    }
                }
                return _instance;
            }
        }
        private static readonly object sync = new object();
        private static OzDeliveryQueueImmediate _instance;

        /// <summary>
        /// The outstanding stores are created before the persisted items are set up. Loaded items
        /// are not sent here: they go out when their station's link is established, and cleanup
        /// starts only after the next AddToQ.
        /// </summary>
        private OzDeliveryQueueImmediate()
        {
            createOutstandingStore();
            MakePersistent("P2P", "P2P_DeliveryQueueIM", "Task");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzDeliveryQueueItem), this, true);
            setupLogging();
            OzLogger.Log(M.LogSource, LogLevel.Information, "Loaded " + Count.ToString() + " items.");
            subscribeForLinkEstablishedEvents();
            subscribeForLinkLostEvents();
            subscribeForSubmitResultEvents();
            subscribeForStationRemoved();
        }

        /// <summary>
        /// Detaches the four event handlers attached in the constructor before base disposal.
        /// </summary>
        protected override void SafeDispose()
        {
            unsubscribeFromStationRemoved();
            unsubscribeFromSubmitResultEvents();
            unsubscribeFromLinkEstablihedEvents();
            unsubscribeFromLinkLostEvents();
            base.SafeDispose();
        }

        private void subscribeForLinkLostEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost += S2S_LinkAvailability_OnLinkLost;
        }
        private void unsubscribeFromLinkLostEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost -= S2S_LinkAvailability_OnLinkLost;
        }
        private void S2S_LinkAvailability_OnLinkLost(object sender, OzP2PConnectionLostArgs e)
        {
            // Link-lost events for station IDs beginning with "Undefined_" are ignored.
            if (e.StationID.StartsWith("Undefined_")) return;

            OzLogger.Log(LogSources, LogLevel.Information, "[OzDeliveryQueueImmediate] Link lost. To station: " + e.StationID);
            moveMessagesToStoreAndForwardQueue(e.StationID);
        }
        /// <summary>
        /// On link loss, unexpired tasks for the station are offered to store-and-forward whatever
        /// their PDU type. moveToStorage reports those the other queue refuses.
        /// </summary>
        private void moveMessagesToStoreAndForwardQueue(string stationID)
        {
            foreach (var task in Select().Where(task => task.ThroughStationID == stationID).Query())
            {
                if (removeExpiredTask(task))
                    continue;

                moveToStorage(task);
            }
        }

        /// <summary>
        /// The guard checks link availability, but the handler is attached to the transport's
        /// send-failure event.
        /// </summary>
        private void subscribeForSubmitResultEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_Transport.OnDataSendFailed += LinkManager_OnP2PDataSendFailed;
        }
        private void unsubscribeFromSubmitResultEvents()
        {
            if (OzFeatureP2PS2S.S2S_LinkAvailability == null) return;
            OzFeatureP2PS2S.S2S_Transport.OnDataSendFailed -= LinkManager_OnP2PDataSendFailed;
        }
        private void LinkManager_OnP2PDataSendFailed(object sender, OzP2PDataTransmitArgs e)
        {
            handleDataSendFailed(e.StationID, e.PDU, "Network submit failure");
        }

    }
}
