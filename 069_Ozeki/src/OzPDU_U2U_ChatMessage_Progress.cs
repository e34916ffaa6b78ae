/*
 * Data-contract message that reports progress of a chat message between stations and refers back
 * to the original through SubmitReference. Its Command is a fixed ID. The progress date is stored
 * as a UTC string in the form "yyyy-MM-dd HH:mm:ss"; SetProgressDate writes it, and
 * GetProgressDate reads it back as local time.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Progress")]
    [DataContract(Name = "OzPDU_U2U_ChatMessage_Progress", Namespace = "Ozeki")]
    public class OzPDU_U2U_ChatMessage_Progress : OzPDU_U2U {
        public const string CommandID = "52a85ad0-99a2-4e82-95bb-e1cf99b85610";
        [DataMember]
        public string FromStation;
        [DataMember]
        public string ToStation;
        [DataMember]
        public string ToDomain;
        [DataMember]
        public string Data;
        [DataMember]
        public string SubmitReference;
        [DataMember]
        public string ProgressAtConnection;
        [DataMember]
        public string ProgressAtAddress;
        [DataMember]
        public string ProgressDate;
        [DataMember]
        public string ProgressDetails;
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_ChatMessage_Progress() { }
        public OzPDU_U2U_ChatMessage_Progress(string fromStation, string toStation, string data, string submitReference, string validUntil) {
            FromStation = fromStation;
            ToStation = toStation;
            Data = data;
            ValidUntil = validUntil;
            SubmitReference = submitReference;
        }
        /// <summary>
        /// A null or unparsable string yields the current local time. A parsed value is always
        /// treated as UTC, so "10:00:00" read in a UTC+2 zone returns 12:00:00 local.
        /// </summary>
        public DateTime GetProgressDate() {
            if (!DateTime.TryParse(ProgressDate, out DateTime parsed)) {
                return DateTime.Now;
            }
            return DateTime.SpecifyKind(parsed, DateTimeKind.Utc).ToLocalTime();
        }
        /// <summary>
        /// Converts to UTC and keeps whole seconds only, so any fraction of a second is dropped. A
        /// value of unspecified kind is treated as local by ToUniversalTime.
        /// </summary>
        public void SetProgressDate(DateTime receivedDate) {
            ProgressDate = receivedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
