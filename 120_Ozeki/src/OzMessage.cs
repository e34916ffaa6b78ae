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
        [DataMember] public bool IsViewReportRequested;
        [DataMember] public bool IsHighlighted;
        [DataMember] public OzMessageDeliveryStatus DeliveryStatus;
        [DataMember] public bool DeliveryHistoryEnabled;

        /// <summary>
        /// When the message reached this system, DateTime.MinValue while not known.
        /// </summary>
        [DataMember] public DateTime ReceivedDate;

        /// <summary>
        /// When the message was submitted (the receiver accepted it).
        /// </summary>
        [DataMember] public DateTime SubmittedDate;

        /// <summary>
        /// When the submit or the delivery failed.
        /// </summary>
        [DataMember] public DateTime FailedDate;

        [DataMember] public bool IsSubmitted;
        [DataMember] public bool IsDelivered;
        [DataMember] public bool IsViewed;
        [DataMember] public bool IsModified;
        [DataMember] public bool IsDeleted;
        [DataMember] public string Signature;

        // The tags, reports and history are copied with the message (Fork), so a copy can be
        // changed without changing the original.
        [DataMember, OzA_Fork] private OzTags _tags;
        [DataMember, OzA_Fork] private OzSubmitReport _submitReport;
        [DataMember, OzA_Fork] private List<OzSubmitReport> _submitReports;
        [DataMember, OzA_Fork] private List<OzProgressReport> _progressReports;
        [DataMember, OzA_Fork] private List<OzDeliveryReport> _deliveryReports;
        [DataMember, OzA_Fork] private List<OzViewReport> _viewReports;
        [DataMember, OzA_Fork] private List<OzMessageDeliveryEvent> _deliveryHistory;

        public OzTags Tags
        {
            get { return _tags ?? (_tags = new OzTags()); }
            set { _tags = value; }
        }

        [field: OzA_Fork(OzA_Fork.ForkMode.SetNull)]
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

        public OzMessage(string fromAddress, string toAddress, string text)
            : this()
        {
            FromAddress = fromAddress;
            ToAddress = toAddress;
            Text = text;
        }

        public bool IsSystemMessage()
        {
            return Text != null && Text.StartsWith(OzMessageSystem.Header);
        }

        /// <summary>
        /// A system message that carries a file (FILE_MESSAGE).
        /// </summary>
        public bool IsFileMessage()
        {
            OzMessageSystem sys = OzMessageSystem.Decode(this);
            return sys != null && sys.Command == "FILE_MESSAGE";
        }

        /// <summary>
        /// A copy of the message with the same ID; its tags, reports and history are its own.
        /// A caller that needs a message of its own calls CreateNewID on the copy.
        /// </summary>
        public OzMessage Fork()
        {
            return M.Fork() as OzMessage;
        }

        /// <summary>
        /// "connection@station" of the recipient.
        /// </summary>
        public string ToConnectionAndStation
        {
            get { return ToConnection + "@" + ToStation; }
        }

        public string ReceivedDateString
        {
            get { return dateString(ReceivedDate); }
        }

        /// <summary>
        /// The submit date of a submitted message, otherwise the date it failed.
        /// </summary>
        public DateTime SubmittedOrFailedDate
        {
            get { return SubmittedDate > DateTime.MinValue ? SubmittedDate : FailedDate; }
        }

        public string SubmittedOrFailedDateString
        {
            get { return dateString(SubmittedOrFailedDate); }
        }

        private static string dateString(DateTime date)
        {
            return date == DateTime.MinValue ? "" : date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        #region Tags, attachments

        public void AddTag(string tagName, string tagValue)
        {
            Tags.AddTag(tagName, tagValue);
        }

        public Dictionary<string, string> GetTags()
        {
            return Tags.GetTagsCopy();
        }

        public void ClearTags()
        {
            Tags.Clear();
        }

        private const string AttachmentPathTag = "Attachment_Path__";

        /// <summary>
        /// Adds a file to the message as tags Attachment_Path__n, Attachment_Name__n and
        /// Attachment_Mime__n (n from 1); a missing name is the file name, a missing mime type
        /// comes from the extension.
        /// </summary>
        public void AttachmentAdd(string filePath, string name, string mime)
        {
            int position = 1;
            while (Tags.ContainsTag(AttachmentPathTag + position))
            {
                position++;
            }
            Tags.AddTag(AttachmentPathTag + position, filePath);
            Tags.AddTag("Attachment_Name__" + position, string.IsNullOrEmpty(name) ? System.IO.Path.GetFileName(filePath) : name);
            Tags.AddTag("Attachment_Mime__" + position, string.IsNullOrEmpty(mime) ? OzHTTPContentType.GetMimeType(System.IO.Path.GetExtension(filePath)) : mime);
        }

        public bool AttachmentPresent()
        {
            return Tags.ContainsTag(AttachmentPathTag + 1);
        }

        /// <summary>
        /// The path of the first attachment, null when there is none.
        /// </summary>
        public string AttachmentGetFirstPath()
        {
            string path;
            return Tags.TryGetTag(AttachmentPathTag + 1, out path) ? path : null;
        }

        #endregion

        #region Changes made by the user (chat)

        public void Delete()
        {
            IsDeleted = true;
        }

        public void Modify(string text)
        {
            Text = text;
            IsModified = true;
        }

        public void Highlight()
        {
            IsHighlighted = true;
        }

        public void Unhighlight()
        {
            IsHighlighted = false;
        }

        #endregion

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
            lock (ItemAccessLock)
            {
                if (_submitReports == null)
                {
                    _submitReports = new List<OzSubmitReport>();
                }
                _submitReports.Add(report);
            }
            _submitReport = report;
            if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted)
            {
                DeliveryStatus = OzMessageDeliveryStatus.Submitted;
                IsSubmitted = true;
                SubmittedDate = report.SubmitResultDate;
            }
            else if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected)
            {
                DeliveryStatus = OzMessageDeliveryStatus.SubmitFailed;
                FailedDate = report.SubmitResultDate;
            }
        }

        public List<OzSubmitReport> GetSubmitReportListCopy()
        {
            lock (ItemAccessLock)
            {
                return _submitReports == null ? new List<OzSubmitReport>() : _submitReports.ToList();
            }
        }

        public void AddToProgressReportList(OzProgressReport report)
        {
            if (report == null)
            {
                return;
            }
            lock (ItemAccessLock)
            {
                if (_progressReports == null)
                {
                    _progressReports = new List<OzProgressReport>();
                }
                _progressReports.Add(report);
            }
        }

        public List<OzProgressReport> GetProgressReportListCopy()
        {
            lock (ItemAccessLock)
            {
                return _progressReports == null ? new List<OzProgressReport>() : _progressReports.ToList();
            }
        }

        /// <summary>
        /// Records that a recipient has seen the message.
        /// </summary>
        public void AddViewedReport(OzViewReport report)
        {
            if (report == null)
            {
                return;
            }
            lock (ItemAccessLock)
            {
                if (_viewReports == null)
                {
                    _viewReports = new List<OzViewReport>();
                }
                _viewReports.Add(report);
            }
            IsViewed = true;
        }

        /// <summary>
        /// The latest view report, null while there is none.
        /// </summary>
        public OzViewReport ViewReport
        {
            get
            {
                lock (ItemAccessLock)
                {
                    return _viewReports == null || _viewReports.Count == 0 ? null : _viewReports[_viewReports.Count - 1];
                }
            }
        }

        public List<OzViewReport> GetViewedReportsCopy()
        {
            lock (ItemAccessLock)
            {
                return _viewReports == null ? new List<OzViewReport>() : _viewReports.ToList();
            }
        }

        /// <summary>
        /// True when the connection at the station (with the address) has already seen the
        /// message.
        /// </summary>
        public bool ContainsViewReport(string connection, string station, string address)
        {
            return GetViewedReportsCopy().Any(r => r.ViewedByConnection == connection && r.ViewedByStation == station && r.ViewedByAddress == (address ?? ""));
        }

        /// <summary>
        /// Forgets every submit, progress, delivery and view report and the flags they set.
        /// </summary>
        public void ClearReports()
        {
            lock (ItemAccessLock)
            {
                _submitReport = null;
                _submitReports = null;
                _progressReports = null;
                _deliveryReports = null;
                _viewReports = null;
            }
            IsSubmitted = false;
            IsDelivered = false;
            IsViewed = false;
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
                IsDelivered = true;
            }
            else if (report.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered)
            {
                DeliveryStatus = OzMessageDeliveryStatus.DeliveryFailed;
                FailedDate = report.DeliveryDate;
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

        public void ClearDeliveryHistory()
        {
            lock (ItemAccessLock)
            {
                _deliveryHistory = null;
            }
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

        /// <summary>
        /// "connection/address" of the sender.
        /// </summary>
        public string ToStringFromConnectionAndAddress()
        {
            return FromConnection + "/" + FromAddress;
        }

        /// <summary>
        /// The description with the whole text and the tags.
        /// </summary>
        public string ToStringLong()
        {
            StringBuilder sb = new StringBuilder(ToString());
            foreach (KeyValuePair<string, string> tag in GetTags())
            {
                sb.Append("; ").Append(tag.Key).Append('=').Append(tag.Value);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return "Message " + ID + " from " + FromConnection + "/" + FromAddress + " to " + ToConnection + "/" + ToAddress + ": " + Text;
        }

        /// <summary>
        /// Signs the text with the private key (OzFeatureEncryption.Sign: RSA, SHA-384, the text
        /// as ASCII) into Signature; false when it cannot.
        /// </summary>
        public bool Sign(string privateKey)
        {
            string signature;
            if (!OzFeatureEncryption.Sign(Text ?? "", privateKey, out signature))
                return false;
            Signature = signature;
            return true;
        }

        /// <summary>
        /// Signs the text with the certificate's RSA private key (SHA-384, PKCS #1, the text as
        /// ASCII, as IsSignatureValid checks it) into Signature; false when it cannot.
        /// </summary>
        public bool Sign(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            using (var rsa = certificate == null ? null : System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(certificate))
            {
                if (rsa == null)
                    return false;
                Signature = Convert.ToBase64String(rsa.SignData(new ASCIIEncoding().GetBytes(Text ?? ""), System.Security.Cryptography.HashAlgorithmName.SHA384, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
                return true;
            }
        }

        /// <summary>
        /// Whether Signature was made over the text (as Sign makes it) with the key of the
        /// certificate. No certificate or no signature is not valid.
        /// </summary>
        public bool IsSignatureValid(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            if (certificate == null || string.IsNullOrEmpty(Signature))
                return false;
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(Signature);
            }
            catch (FormatException)
            {
                return false;
            }
            return OzFeatureEncryption.IsSignatureValid(new ASCIIEncoding().GetBytes(Text ?? ""), signature, certificate);
        }
    }
}
