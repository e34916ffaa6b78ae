/*
 * Serializable peer-to-peer PDU reporting that a chat message was accepted, identified by a fixed
 * CommandID and carrying conversation, sender, recipient and message identifiers. The submit time
 * is stored as UTC text and read back as local time.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzPDU_U2U_ChatMessage_Submitted")]
    [KnownType(typeof(OzMessage))]
    [OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Submitted")]
    public class OzPDU_U2U_ChatMessage_Submitted : OzPDU_U2U
    {
        /// <summary>
        /// Command always returns this constant, so every instance carries the same command ID.
        /// </summary>
        public const string CommandID = "c1e9cb28-feed-4637-8221-a5a05831b2bf";
        [DataMember]
        public override string Command { get { return CommandID; } }

        [DataMember]
        public string ConversationID;

        [DataMember]
        public string FromConnection;

        [DataMember]
        public string FromStation;

        [DataMember]
        public string FromAddress;

        [DataMember]
        public string ToConnection;

        [DataMember]
        public string ToStation;

        [DataMember]
        public string ToAddress;

        [DataMember]
        public string MessageID;

        [DataMember]
        public string SubmitAcceptedDate;

        [DataMember]
        public string PositionInDialog;

        public OzPDU_U2U_ChatMessage_Submitted() : base()
        {
        }

        /// <summary>
        /// A missing or unparsable value falls back to the current local time; a parsed value is
        /// treated as UTC and converted to local time.
        /// </summary>
        public DateTime GetSubmitAcceptedDate()
        {
            if (!DateTime.TryParse(SubmitAcceptedDate, out DateTime dt))
                return DateTime.Now;

            return DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime();
        }

        public void SetSubmitAcceptedDate(DateTime submitAcceptedDate)
        {
            // Stores UTC to whole seconds, so milliseconds are dropped and a round trip through
            // GetSubmitAcceptedDate can differ by under a second.
            SubmitAcceptedDate = submitAcceptedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
