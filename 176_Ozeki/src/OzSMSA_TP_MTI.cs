/*
 * Holds the TP message type indicator as an MTIType, defaulting to SMS_SUBMIT, and renders it
 * through the OzA_NiceTypeName text on each member.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_MTI", Namespace="Ozeki")]
    public class OzSMSA_TP_MTI : OzSMSA
    {
        [DataMember()]
        public virtual OzSMSA_TP_MTI.MTIType Value { get; set; }
        
        public OzSMSA_TP_MTI()
        {
            this.Value = OzSMSA_TP_MTI.MTIType.SMS_SUBMIT;
        }

        public override string ToString()
        {
            return OzA_NiceTypeName.Get(this.Value);
        }

        /// <summary>
        /// These numbers 0 to 6 are internal identifiers, not the two-bit code read from the PDU;
        /// OzSMSA_TP_MTI_MT translates between the two.
        /// </summary>
        public enum MTIType : int
        {
            [OzA_NiceTypeName("Deliver report")]
            SMS_DELIVER_REPORT = 0,
            [OzA_NiceTypeName("Deliver")]
            SMS_DELIVER = 1,
            [OzA_NiceTypeName("Submit")]
            SMS_SUBMIT = 2,
            [OzA_NiceTypeName("Submit report")]
            SMS_SUBMIT_REPORT = 3,
            [OzA_NiceTypeName("Command")]
            SMS_COMMAND = 4,
            [OzA_NiceTypeName("Status report")]
            SMS_STATUS_REPORT = 5,
            [OzA_NiceTypeName("Reserved")]
            RESERVED = 6,
        }
    }
}
