/*
 * Defines a serializable peer message that carries progress details for a submitted chat message;
 * the Command property returns the same fixed command ID for every instance. The progress date
 * travels as UTC text in one fixed format: SetProgressDate writes that text and GetProgressDate
 * reads it back as local time.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Progress")]
    [DataContract(Name = "OzPDU_U2U_ChatMessage_Progress", Namespace = "Ozeki")]
	public class OzPDU_U2U_ChatMessage_Progress : OzPDU_U2U
	{
        #region Message attributes
        public const string CommandID = "52a85ad0-99a2-4e82-95bb-e1cf99b85610";
        [DataMember]
        public String FromStation;
        [DataMember]
        public String ToStation;
        [DataMember]
        public String ToDomain;
        [DataMember]
        public String Data;
        [DataMember]
        public String SubmitReference;
        [DataMember]
        public String ProgressAtConnection;
        [DataMember]
        public String ProgressAtAddress;
        [DataMember]
        public String ProgressDate;
        [DataMember]
        public String ProgressDetails;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion
        public OzPDU_U2U_ChatMessage_Progress()
        {
        }

        public OzPDU_U2U_ChatMessage_Progress (string fromStation, string toStation, string data, string submitReference, string validUntil)
        {
            FromStation = fromStation;
            ToStation = toStation;
            Data = data;
            ValidUntil = validUntil;
            SubmitReference = submitReference;
        }

        public DateTime GetProgressDate()
        {
            DateTime progressDate;
            // A null or unparsable ProgressDate falls back to the current local time instead of
            // throwing.
            if (!DateTime.TryParse(ProgressDate, out progressDate))
			{
				return DateTime.Now;
			}
            // The stored text carries no zone marker, so the parsed value is labelled UTC before
            // conversion; for example, a stored 10:00:00 read on a machine at UTC+2 comes back as
            // 12:00:00 local.
            return DateTime.SpecifyKind(progressDate, DateTimeKind.Utc).ToLocalTime();
        }

        public void SetProgressDate(DateTime receivedDate)
        {
            // The value is converted to UTC first and written in a 24-hour pattern with no zone
            // and no fraction, which GetProgressDate expects; any sub-second part is dropped.
            ProgressDate = receivedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
