/*
 * Acknowledges that a chat message was received, naming the conversation, the message, its
 * original sender and recipient, and the receiving party. The receipt time is stored by
 * SetReceivedDate as UTC text and turned back into local time by GetReceivedDate.
 */
using System;
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_ChatMessage_Received",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Received")]
    [KnownType(typeof(OzMessage))]
    public class OzPDU_U2U_ChatMessage_Received
        :
            OzPDU_U2U
    {
        public new const string CommandID = "f31da9fc-da99-4710-a307-99d2382074b7";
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
        public string ReceivedByConnection;
        [DataMember]
        public string ReceivedByAddress;
        [DataMember]
        public string ReceivedByStation;
        // ISO UTC string
        [DataMember]
        public string ReceivedDate;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_ChatMessage_Received()
        {
        }

        /// <summary>
        /// Treats the stored text as UTC and returns it in local time; a null or unparseable value
        /// gives the current local time. Unlike the base dates, it is parsed with the current
        /// culture.
        /// </summary>
        public DateTime GetReceivedDate()
        {
            DateTime dateTime;
            if (!DateTime.TryParse( ReceivedDate, out dateTime ) )
            {
                return DateTime.Now;
            }
            return DateTime.SpecifyKind( dateTime, DateTimeKind.Utc ).ToLocalTime();
        }
        /// <summary>
        /// Converts to UTC first, and ToUniversalTime treats an Unspecified kind as local, so a
        /// local receipt time is stored as UTC in the same pattern as the base dates.
        /// </summary>
        public void SetReceivedDate( DateTime receivedDate )
        {
            this.ReceivedDate =
                receivedDate.ToUniversalTime()
                .ToString( "yyyy-MM-dd HH:mm:ss" );
        }
    }
}
