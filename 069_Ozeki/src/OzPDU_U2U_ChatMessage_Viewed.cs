/*
 * Reports that a chat message was viewed, naming the conversation, the message, its original
 * sender and recipient, and who viewed it. SetViewedDate writes ViewedDate as UTC text and
 * GetViewedDate reads it back in local time.
 */
using System;
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_ChatMessage_Viewed",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Viewed")]
    [KnownType(typeof(OzMessage))]
    public class OzPDU_U2U_ChatMessage_Viewed
        :
            OzPDU_U2U
    {
        public new const string CommandID = "03d20124-91db-41a0-b8a9-a0aa8317745f";
        [DataMember]
        public string ConversationID;
        [DataMember]
        public string MessageID;
        // ISO UTC string
        [DataMember]
        public string ViewedDate;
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
        public string ViewedByConnection;
        [DataMember]
        public string ViewedByStation;
        [DataMember]
        public string ViewedByAddress;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_ChatMessage_Viewed()
        {
        }

        /// <summary>
        /// Treats the stored text as UTC and returns it in local time; a null or unparseable value
        /// gives the current local time, and parsing uses the current culture.
        /// </summary>
        public DateTime GetViewedDate()
        {
            DateTime dateTime;
            if ( !DateTime.TryParse( ViewedDate, out dateTime ) )
            {
                return DateTime.Now;
            }
            return DateTime.SpecifyKind( dateTime, DateTimeKind.Utc ).ToLocalTime();
        }
        /// <summary>
        /// Converts to UTC first, with an Unspecified kind treated as local by ToUniversalTime,
        /// then writes the same date pattern the base class uses.
        /// </summary>
        public void SetViewedDate( DateTime viewedDate )
        {
            ViewedDate = viewedDate.ToUniversalTime().ToString( "yyyy-MM-dd HH:mm:ss" );
        }
    }
}
