/*
 * Defines serializable data contracts for a chat conversation, its messages and view/delivery
 * reports, plus a string-only delivery report payload. The last message ID, last report ID and
 * last report date come from the final list entries, so they follow the order items were appended,
 * not any sort. Each report ID is an MD5 hash of the report's own fields, so identical reports
 * share an ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    using System.Runtime.Serialization;

    [DataContract(Name = "OzChatConversation", Namespace = "Ozeki")]

    public class OzChatConversation
    {

        [DataMember]
        public string ConversationID;
        [DataMember]
        public string Secret;
        [DataMember]
        public bool IsGroup;
        [DataMember]
        public string DisplayName;
        [DataMember]
        public string Instance;
        [DataMember]
        public string[] Participants;
        [DataMember]
        public List<OzMessage> Messages;
        /// <summary>
        /// Left out of serialized output when it holds the default DateTime.MinValue, and may be
        /// missing on input.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastMessageEnvelopeCreateDate;
        [DataMember]
        public List<OzChatMessageReport> Reports;

        public string LastMessageID
        {
            get
            {
                // An empty string stands for "no messages", including a null list.
                if (Messages == null || Messages.Count < 1) return "";
                return Messages[Messages.Count - 1].ID;
            }
        }

        public string LastReportID
        {
            get
            {
                if (Reports == null || Reports.Count < 1)
                {
                    return "";
                }
                return Reports[Reports.Count - 1].ReportID;
            }
        }

        public DateTime LastReportDate
        {
            get
            {
                // MinValue when there are no reports, so it compares earlier than any real date.
                if (Reports == null || Reports.Count < 1) return DateTime.MinValue;
                return Reports[Reports.Count - 1].ReportCreatedAt;
            }
        }

        /// <summary>
        /// DataContractSerializer skips this constructor, so deserialized objects can have null
        /// lists; the getters above tolerate that.
        /// </summary>
        public OzChatConversation()
        {
            Messages = new List<OzMessage>();
            Reports = new List<OzChatMessageReport>();
        }

        public override string ToString()
        {
            string parts = string.Empty;
            if (Participants != null && Participants.Length > 0)
            {
                // Joins participants with "*" and a trailing space, e.g. ["a", "b"] gives "a*b ID:
                // ...".
                parts = string.Join("*", Participants) + " ";
            }
            // The "Instance" shown is the MD5 of ConversationID + Secret, not the Instance field.
            return parts + "ID: " + ConversationID + " Instance: " + CyneTraStrings.md5(ConversationID + Secret);
        }

    }

    [DataContract(Name = "OzChatMessageReport", Namespace = "Ozeki")]

    public class OzChatMessageReport
    {
        /// <summary>
        /// These strings match the names of the OzReportType members.
        /// </summary>
        public const string REPORT_TYPE_DELIVERED = "delivered";
        public const string REPORT_TYPE_VIEWED = "viewed";

        [DataMember]
        public string MessageID;
        [DataMember]
        public OzReportType ReportType;
        [DataMember]
        public string UserId;
        [DataMember]
        public string StationId;
        [DataMember]
        public DateTime ReportCreatedAt;

        public string ReportID
        {
            get
            {
                // Joins the UTC timestamp, message ID, station ID, type name and user ID with
                // commas, in that order, and hashes the result; changing any field or the order
                // changes the ID.
                return CyneTraStrings.md5(String.Join(",", OzDateTime.ToUtcString(ReportCreatedAt), MessageID, StationId, ReportType, UserId));
            }
        }

        public override string ToString()
        {
            return MessageID + ", " + ReportType.ToString() + ", " + UserId + ", " + StationId + ", " + ReportCreatedAt.ToString("yy-MM-dd HH:mm");
        }

        public enum OzReportType
        {
            /// <summary>
            /// First member, so it is the value of an unset ReportType.
            /// </summary>
            undefined,
            delivered,
            viewed
        }
    }

    /// <summary>
    /// Every field is a string, including the delivery date.
    /// </summary>
    [DataContract()]
    internal class OzDeliveryReportData
    {
        [DataMember]
        public string DeliveryStatus;
        [DataMember]
        public string DeliveryDate;
        [DataMember]
        public string SubmitReference;
        [DataMember]
        public string StatusMessage;
        [DataMember]
        public string DeliveredToStation;
        [DataMember]
        public string DeliveredToConnection;
        [DataMember]
        public string DeliveredToAddress;
        [DataMember]
        public string DeliveryReportReceivedThrough;
    }
}
