using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A message: who sends it (connection, address, station) to whom, its text and tags, when
    /// to send it and how long it is valid, and what became of it (submit and delivery reports,
    /// delivery status and history).
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Message")]
    [DataContract(Name = "OzMessage", Namespace = "Ozeki")]
    public class OzMessage : OzManagedItem
    {
        /// <summary>
        /// A message whose send time is not later than this (now plus a few seconds) is sent at
        /// once instead of being scheduled.
        /// </summary>
        public const int ScheduleThresholdSeconds = 10;

        public static DateTime MessageCreateDateWithOffset
        {
            get { return OzDateTime.Now.AddSeconds(ScheduleThresholdSeconds); }
        }

        [DataMember] public string FromConnection;
        [DataMember] public string FromAddress;
        [DataMember] public string FromStation;
        [DataMember] public string ToConnection;
        [DataMember] public string ToAddress;
        [DataMember] public string ToStation;
        [DataMember] public string Text;

        [DataMember] public DateTime CreateDate;

        /// <summary>
        /// When to send the message; the create date means at once.
        /// </summary>
        [DataMember] public DateTime TimeToSend;

        /// <summary>
        /// The message is dropped when not sent by then; DateTime.MinValue means no limit.
        /// </summary>
        [DataMember] public DateTime ValidUntil;

        /// <summary>
        /// Seconds to wait after sending this message before the next one.
        /// </summary>
        [DataMember] public int DelayAfter;

        [DataMember] public bool IsSubmitReportRequested;
        [DataMember] public bool IsDeliveryReportRequested;
        [DataMember] public bool IsHighlighted;
        [DataMember] public OzMessageDeliveryStatus DeliveryStatus;
        [DataMember] public bool DeliveryHistoryEnabled;

        [DataMember] private OzTags _tags;
        [DataMember] private OzSubmitReport _submitReport;
        [DataMember] private List<OzDeliveryReport> _deliveryReports;
        [DataMember] private List<OzMessageDeliveryEvent> _deliveryHistory;

        public OzTags Tags
        {
            get { return _tags ?? (_tags = new OzTags()); }
            set { _tags = value; }
        }

        public event EventHandler<OzEventArgs<OzMessageDeliveryEvent>> OnDeliveryHistoryUpdate;

        public OzMessage()
        {
            CreateDate = OzDateTime.Now;
            TimeToSend = CreateDate;
            ValidUntil = DateTime.MinValue;
            DeliveryStatus = OzMessageDeliveryStatus.NotYetSubmitted;
        }

        public OzMessage(string fromConnection, string fromAddress, string toConnection, string toAddress, string text)
            : this()
        {
            FromConnection = fromConnection;
            FromAddress = fromAddress;
            ToConnection = toConnection;
            ToAddress = toAddress;
            Text = text;
        }

        public bool IsSystemMessage()
        {
            return Text != null && Text.StartsWith(OzMessageSystem.Header);
        }

        #region Submit and delivery reports

        public OzSubmitReport SubmitReport
        {
            get { return _submitReport; }
        }

        /// <summary>
        /// Records the submit result and moves the delivery status accordingly.
        /// </summary>
        public void AddSubmitReport(OzSubmitReport report)
        {
            if (report == null)
            {
                return;
            }
            _submitReport = report;
            if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted)
            {
                DeliveryStatus = OzMessageDeliveryStatus.Submitted;
            }
            else if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected)
            {
                DeliveryStatus = OzMessageDeliveryStatus.SubmitFailed;
            }
        }

        /// <summary>
        /// The latest delivery report, null while there is none.
        /// </summary>
        public OzDeliveryReport DeliveryReport
        {
            get
            {
                lock (ItemAccessLock)
                {
                    return _deliveryReports == null || _deliveryReports.Count == 0 ? null : _deliveryReports[_deliveryReports.Count - 1];
                }
            }
        }

        public void AddToDeliveryReportList(OzDeliveryReport report)
        {
            if (report == null)
            {
                return;
            }
            lock (ItemAccessLock)
            {
                if (_deliveryReports == null)
                {
                    _deliveryReports = new List<OzDeliveryReport>();
                }
                _deliveryReports.Add(report);
            }
            if (report.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                DeliveryStatus = OzMessageDeliveryStatus.Delivered;
            }
            else if (report.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered)
            {
                DeliveryStatus = OzMessageDeliveryStatus.DeliveryFailed;
            }
        }

        public List<OzDeliveryReport> GetDeliveryReportListCopy()
        {
            lock (ItemAccessLock)
            {
                return _deliveryReports == null ? new List<OzDeliveryReport>() : _deliveryReports.ToList();
            }
        }

        #endregion

        #region Delivery history

        /// <summary>
        /// Adds a line to the delivery history (kept only while DeliveryHistoryEnabled).
        /// </summary>
        public void AddToDeliveryHistory(string deliveryEvent)
        {
            if (!DeliveryHistoryEnabled || deliveryEvent == null)
            {
                return;
            }
            OzMessageDeliveryEvent ev = new OzMessageDeliveryEvent(deliveryEvent);
            lock (ItemAccessLock)
            {
                if (_deliveryHistory == null)
                {
                    _deliveryHistory = new List<OzMessageDeliveryEvent>();
                }
                _deliveryHistory.Add(ev);
            }
            OnDeliveryHistoryUpdate?.Invoke(this, new OzEventArgs<OzMessageDeliveryEvent>(ev));
        }

        public OzMessageDeliveryHistory GetDeliveryHistoryCopy()
        {
            OzMessageDeliveryHistory res = new OzMessageDeliveryHistory();
            lock (ItemAccessLock)
            {
                if (_deliveryHistory != null)
                {
                    res.AddRange(_deliveryHistory);
                }
            }
            return res;
        }

        #endregion

        /// <summary>
        /// One-line description for logs; the side the connection c is on is left out.
        /// </summary>
        public string ToStringShort(OzC c)
        {
            StringBuilder sb = new StringBuilder();
            string cid = c == null ? null : c.ID;
            if (FromConnection != cid)
            {
                sb.Append("From: ").Append(FromConnection).Append('/').Append(FromAddress).Append(' ');
            }
            if (ToConnection != cid)
            {
                sb.Append("To: ").Append(ToConnection).Append('/').Append(ToAddress).Append(' ');
            }
            string text = Text ?? "";
            sb.Append("Text: ").Append(text.Length > 40 ? text.Substring(0, 40) + "..." : text);
            return sb.ToString();
        }

        public override string ToString()
        {
            return "Message " + ID + " from " + FromConnection + "/" + FromAddress + " to " + ToConnection + "/" + ToAddress + ": " + Text;
        }
    }
}
