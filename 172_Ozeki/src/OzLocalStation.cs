using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The station-to-station layer of this station (OzFeatureP2P.S2S_Layer). Data of the chat
    /// core goes out as an OzPDU_S2S_Data through the immediate delivery queue (which falls back
    /// to store and forward), split into OzPDU_S2S_DataPart segments when it is long, over the
    /// links of the transport (OzFeatureP2PS2S.S2S_Transport). Received PDUs are acked, acks
    /// clear the delivery queue (its sent/failed outcome is raised as a submit report), segments
    /// are joined, and the data addressed to this station is raised as OnDataReceived; data for
    /// another station is queued on towards it (relaying).
    /// </summary>
    public class OzLocalStation : OzManagedItem, IOzP2P_S2S
    {
        /// <summary>Longest data sent in one PDU; longer data is sent in parts of this size.</summary>
        public const int SegmentSize = 16 * 1024;

        private static readonly object _sync = new object();
        private static OzLocalStation _instance;

        private IOzP2P_S2S_Transport _transport;
        private readonly ConcurrentDictionary<string, string[]> _receivedParts = new ConcurrentDictionary<string, string[]>();

        public event EventHandler<OzEventArgs<OzSubmitReport>> OnSubmitReport;
        public event EventHandler<OzEventArgs<OzProgressReport>> OnProgressReport;
        public event EventHandler<OzEventArgs<OzDeliveryReport>> OnDeliveryReport;
        public event EventHandler<OzEventArgs<OzP2PData>> OnDataReceived;

        public static OzLocalStation Instance
        {
            get
            {
                if (_instance == null)
                    CreateInstance();
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            if (_instance != null) return;
            lock (_sync)
            {
                if (_instance == null)
                    _instance = new OzLocalStation();
            }
        }

        private OzLocalStation()
        {
            ID = "LocalStation";
        }

        #region Start, stop
        public void Start()
        {
            IOzP2P_S2S_Transport transport = OzFeatureP2PS2S.S2S_Transport;
            if (transport == null || transport == _transport) return;
            Stop();
            _transport = transport;
            _transport.OnDataReceived += Transport_OnDataReceived;
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LocalStation] Started. Station: " + OzFeatureMyComputer.StationID);
        }

        public void Stop()
        {
            if (_transport == null) return;
            _transport.OnDataReceived -= Transport_OnDataReceived;
            _transport = null;
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LocalStation] Stopped.");
        }
        #endregion

        #region Send
        /// <summary>
        /// Queues the data for the station it is addressed to.
        /// </summary>
        public void SendData(OzP2PData data)
        {
            if (data == null) return;
            Start();
            var pdu = new OzPDU_S2S_Data(OzFeatureMyComputer.StationID, data.ToStation, data.Data);
            pdu.ID = data.ID;
            if (!string.IsNullOrEmpty(data.ValidUntil))
                pdu.ValidUntil = data.ValidUntil;
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LocalStation] Send. To: " + data.ToStation + ", PDU: " + pdu.ID);
            // This station is its own relay and has no link to itself (the relay manager makes
            // none): data addressed to it is received here.
            if (data.ToStation == OzFeatureMyComputer.StationID)
            {
                callOnSubmitReport(data.ToStation, pdu, OzSubmitReport.SubmitStatusType.Submitted, "Submitted to " + data.ToStation);
                receiveData(pdu);
                return;
            }
            OzDeliveryQueueImmediate.Instance.QueueForDelivery(pdu, data.ToStation, 0);
        }

        /// <summary>
        /// The PDU itself, or for data longer than SegmentSize its parts, each acked on its own.
        /// </summary>
        public List<OzPDU_S2S> SegmentIfNeccessary(OzPDU_S2S pdu)
        {
            var ret = new List<OzPDU_S2S>();
            OzPDU_S2S_Data data = pdu as OzPDU_S2S_Data;
            if (data == null || data.Data == null || data.Data.Length <= SegmentSize)
            {
                ret.Add(pdu);
                return ret;
            }
            int total = (data.Data.Length + SegmentSize - 1) / SegmentSize;
            for (int i = 0; i < total; i++)
            {
                string part = data.Data.Substring(i * SegmentSize, Math.Min(SegmentSize, data.Data.Length - i * SegmentSize));
                var segment = new OzPDU_S2S_DataPart(data.FromStation, data.ToStation, data.ID, part, i, total);
                segment.ValidUntil = data.ValidUntil;
                ret.Add(segment);
            }
            return ret;
        }

        public void SendToLayerBelowSegments(string stationID, List<OzPDU_S2S> segments)
        {
            IOzP2P_S2S_Transport transport = _transport ?? OzFeatureP2PS2S.S2S_Transport;
            if (transport == null) return;
            foreach (OzPDU_S2S segment in segments)
                transport.SendData(stationID, segment);
        }

        /// <summary>
        /// The delivery queue got the ack of the data: submitted.
        /// </summary>
        public void DeliveryQueue_OnP2PDataSent(string stationID, OzPDU_S2S pdu)
        {
            if (!(pdu is OzPDU_S2S_Data)) return;
            callOnSubmitReport(stationID, pdu, OzSubmitReport.SubmitStatusType.Submitted, "Submitted to " + stationID);
        }

        public void DeliveryQueue_OnP2PDataSendFailed(string stationID, OzPDU_S2S pdu, string errorMessage)
        {
            if (!(pdu is OzPDU_S2S_Data)) return;
            callOnSubmitReport(stationID, pdu, OzSubmitReport.SubmitStatusType.Rejected, errorMessage);
        }

        private void callOnSubmitReport(string stationID, OzPDU_S2S pdu, OzSubmitReport.SubmitStatusType status, string message)
        {
            var report = new OzSubmitReport();
            report.SubmitResultDate = OzDateTime.Now;
            report.SubmitStatus = status;
            report.SubmitReference = pdu.ID;
            report.StatusMessage = message;
            report.SubmittedToStation = stationID;
            OnSubmitReport.Raise(this, new OzEventArgs<OzSubmitReport>(report));
        }
        #endregion

        #region Receive
        private void Transport_OnDataReceived(object sender, OzP2PDataTransmitArgs e)
        {
            OzPDU_S2S pdu = e.PDU;
            if (pdu == null) return;

            if (pdu.IsAckRequest())
            {
                OzPDU_S2S_Response ack = pdu.GetAck();
                ack.FromStation = OzFeatureMyComputer.StationID;
                ack.ToStation = e.StationID;
                _transport?.SendData(e.StationID, ack);
            }

            if (pdu is OzPDU_S2S_DataPartAck partAck)
            {
                OzDeliveryQueueImmediate.Instance.Acked_RemoveFromQueue_DataPart(e.StationID, partAck.ReferencedPduID, partAck.DataID);
                return;
            }
            if (pdu is OzPDU_S2S_DataAck dataAck)
            {
                OzDeliveryQueueImmediate.Instance.Acked_RemoveFromQueue(e.StationID, dataAck.ReferencedPduID, out _);
                return;
            }
            if (pdu is OzPDU_S2S_DataRejected rejected)
            {
                if (OzDeliveryQueueImmediate.Instance.TryRemove(rejected.ReferencedPduID, out OzPDU_S2S sent))
                    DeliveryQueue_OnP2PDataSendFailed(e.StationID, sent, "Rejected by " + e.StationID);
                return;
            }
            if (pdu is OzPDU_S2S_DataPart part)
            {
                receivePart(part);
                return;
            }
            if (pdu is OzPDU_S2S_Data data)
            {
                receiveData(data);
            }
        }

        private void receivePart(OzPDU_S2S_DataPart part)
        {
            if (part.TotalParts <= 0 || part.PartNumber < 0 || part.PartNumber >= part.TotalParts) return;
            string[] parts = _receivedParts.GetOrAdd(part.DataID, _ => new string[part.TotalParts]);
            lock (parts)
            {
                if (parts.Length != part.TotalParts) return;
                parts[part.PartNumber] = part.DataPart ?? "";
                if (parts.Any(x => x == null)) return;
            }
            _receivedParts.TryRemove(part.DataID, out _);
            var data = new OzPDU_S2S_Data(part.FromStation, part.ToStation, string.Concat(parts));
            data.ID = part.DataID;
            data.ValidUntil = part.ValidUntil;
            receiveData(data);
        }

        private void receiveData(OzPDU_S2S_Data data)
        {
            if (!string.IsNullOrEmpty(data.ToStation) && data.ToStation != OzFeatureMyComputer.StationID)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LocalStation] Forwarding. From: " + data.FromStation + ", To: " + data.ToStation + ", PDU: " + data.ID);
                OzDeliveryQueueImmediate.Instance.QueueForDelivery(data, data.ToStation, 0);
                return;
            }
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LocalStation] Received. From: " + data.FromStation + ", PDU: " + data.ID);
            var p2pData = new OzP2PData(data.FromStation, data.ToStation, null, data.Data, data.ValidUntil);
            p2pData.ID = data.ID;
            OnDataReceived.Raise(this, new OzEventArgs<OzP2PData>(p2pData));
        }
        #endregion
    }
}
