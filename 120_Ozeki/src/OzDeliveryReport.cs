/*
 * Holds the delivery report of a message as a data contract and a SQL row. It also has a display
 * text and a conversion to and from a string tag dictionary. The constructors stamp the delivery
 * and creation time with the current time and start in Unknown status. The second constructor also
 * sets the connection, status, reference and message. ToTags writes the status by its display name
 * and dates as yyyy-MM-dd HH:mm:ss. FromTags reads them back by the same keys and matches the
 * status against the display names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The delivery report of a submitted message: whether the recipient got it, when, and the
    /// submit reference it belongs to. It travels in message tags through ToTags/FromTags.
    /// </summary>
    [DataContract(Name = "OzDeliveryReport", Namespace = "Ozeki")]
    [OzA_NiceTypeName("DeliveryReport")]
    [OzA_SQLTable("DeliveryReport")]
    public class OzDeliveryReport : OzManagedItem
    {
        /// <summary>
        /// ToTags writes these display names and FromTags matches them, so renaming one changes the
        /// tag format and old tags then read as Unknown.
        /// </summary>
        public enum DeliveryStatusType : byte
        {
            [OzA_NiceTypeName("Unknown")]
            Unknown = 0,
            [OzA_NiceTypeName("Delivered")]
            Delivered,
            [OzA_NiceTypeName("Not delivered")]
            NotDelivered,
            /// <summary>
            /// Not final yet: the receiver still tries to deliver the message.
            /// </summary>
            [OzA_NiceTypeName("Pending")]
            Pending
        }

        /// <summary>
        /// When the report was made.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime CreateDate;

        /// <summary>
        /// The constructor sets this to the current time, so a new report reads as delivered now
        /// until the field is overwritten.
        /// </summary>
        [OzA_SQLColumn("DeliveryDate", DataType = OzDataType.DateTime)]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime DeliveryDate;

        /// <summary>
        /// Stays DateTime.MinValue unless it is set, and ToTags then writes 0001-01-01 00:00:00.
        /// </summary>
        [OzA_SQLColumn("SubmitDate", DataType = OzDataType.DateTime)]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime SubmitDate;

        [OzA_SQLColumn("DeliveryStatus")]
        [DataMember]
        public DeliveryStatusType DeliveryStatus;

        /// <summary>
        /// Ties the report to the submitted message it belongs to; ToString shows it only when it
        /// is not empty.
        /// </summary>
        [OzA_SQLColumn("SubmitReference")]
        [DataMember]
        public string SubmitReference;

        [OzA_SQLColumn("StatusMessage")]
        [DataMember]
        public string StatusMessage;

        [OzA_SQLColumn("FromAddress")]
        [DataMember]
        public string FromAddress;

        /// <summary>
        /// The recipient address of the message the report is about.
        /// </summary>
        [OzA_SQLColumn("ToAddress")]
        [DataMember]
        public string ToAddress;

        /// <summary>
        /// ToString and the tags use this field, not ToAddress, as the address.
        /// </summary>
        [OzA_SQLColumn("DeliveredToAddress")]
        [DataMember]
        public string DeliveredToAddress;

        [OzA_SQLColumn("DeliveredToConnection")]
        [DataMember]
        public string DeliveredToConnection;

        [OzA_SQLColumn("DeliveredToStation")]
        [DataMember(IsRequired = false)]
        public string DeliveredToStation;

        /// <summary>
        /// The connection the report came in on.
        /// </summary>
        [OzA_SQLColumn("DeliveryReportReceivedThrough")]
        [DataMember(IsRequired = false)]
        public string DeliveryReportReceivedOnConnection;

        /// <summary>
        /// CreateDate copies DeliveryDate, so both start as the same instant.
        /// </summary>
        public OzDeliveryReport()
        {
            DeliveryDate = OzDateTime.Now;
            CreateDate = DeliveryDate;
            DeliveryStatus = DeliveryStatusType.Unknown;
        }

        public OzDeliveryReport(string deliveredToConnection, DeliveryStatusType status, string reference, string statusMessage)
            : this()
        {
            DeliveredToConnection = deliveredToConnection;
            DeliveryStatus = status;
            SubmitReference = reference;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// A copy with the same ID.
        /// </summary>
        public OzDeliveryReport Fork()
        {
            // The result of M.Fork is cast with as, which gives null if it is not an
            // OzDeliveryReport.
            return M.Fork() as OzDeliveryReport;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The status is shown by display name. The reference and status message parts are
            // added only when they are not empty.
            sb.Append(OzA_NiceTypeName.Get(DeliveryStatus));
            sb.Append("; To address: ");
            sb.Append(DeliveredToAddress);
            sb.Append("; Delivered: ");
            sb.Append(DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss"));
            if (!string.IsNullOrEmpty(SubmitReference))
            {
                sb.Append("; Reference: ");
                sb.Append(SubmitReference);
            }
            if (!string.IsNullOrEmpty(StatusMessage))
            {
                sb.Append("; Status: ");
                sb.Append(StatusMessage);
            }
            return sb.ToString();
        }

        /// <summary>
        /// ToAddress, CreateDate and the connection and station fields are not carried in the tags.
        /// Null fields are stored as null values.
        /// </summary>
        public Dictionary<string, string> ToTags()
        {
            return new Dictionary<string, string>()
            {
                { "FromAddress", FromAddress },
                { "DeliveredToAddress", DeliveredToAddress },
                { "DeliveryStatus", OzA_NiceTypeName.Get(DeliveryStatus) },
                { "DeliveryDate", DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss") },
                { "SubmitDate", SubmitDate.ToString("yyyy-MM-dd HH:mm:ss") },
                { "SubmitReference", SubmitReference },
                { "StatusMessage", StatusMessage }
            };
        }

        public void FromTags(Dictionary<string, string> tags)
        {
            FromAddress = OzTag.GetStringTag("FromAddress", tags);
            DeliveredToAddress = OzTag.GetStringTag("DeliveredToAddress", tags);
            string status = OzTag.GetStringTag("DeliveryStatus", tags);
            // Starting from Unknown means a missing or unknown status name leaves the report
            // Unknown; "Not delivered" maps back to NotDelivered.
            DeliveryStatus = DeliveryStatusType.Unknown;
            foreach (DeliveryStatusType st in Enum.GetValues(typeof(DeliveryStatusType)))
            {
                if (OzA_NiceTypeName.Get(st) == status)
                {
                    DeliveryStatus = st;
                }
            }
            DeliveryDate = OzTag.GetDateTag("DeliveryDate", tags);
            SubmitDate = OzTag.GetDateTag("SubmitDate", tags);
            SubmitReference = OzTag.GetStringTag("SubmitReference", tags);
            StatusMessage = OzTag.GetStringTag("StatusMessage", tags);
        }
    }
}
