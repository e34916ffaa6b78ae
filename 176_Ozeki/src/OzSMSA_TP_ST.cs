/*
 * Holds the TP status byte: Decode takes one character from the PDU, keeps it raw in IntValue and
 * stores its coarse DeliveryStatusType in the inherited EValue, while the SetValue overloads work
 * the other way, writing a status and a matching code. PossibleValues tells the base which enum
 * EValue draws from.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [Serializable()]
    [DataContract(Name="OzSMSA_1Byte", Namespace="Ozeki")]
    public class OzSMSA_TP_ST : OzSMSA_Enum
    {
        /// <summary>
        /// Casting through object unboxes EValue, so this getter reads it as a DeliveryStatusType.
        /// </summary>
        public OzDeliveryReport.DeliveryStatusType Value
        {
            get
            {
                return (OzDeliveryReport.DeliveryStatusType)(object)this.EValue;
            }
            set
            {
                this.EValue = value;
            }
        }
        /// <summary>
        /// Raw status code from the last Decode or SetValue.
        /// </summary>
        [DataMember()]
        public int IntValue;
        [DataMember()]
        public string Reason;
        
        public OzSMSA_TP_ST()
        {
            this.PossibleValues = typeof(OzDeliveryReport.DeliveryStatusType);
        }
        
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            // A single remaining character is enough here.
            if (pdu.Length > 0)
            {
                int status = CyneTraStrings.ChopChar(ref pdu);
                // Example: 0x45 falls in 0x40..0x5F and gives NotDelivered, while IntValue keeps
                // 0x45.
                this.EValue = ParseStatusReport(status);
                this.IntValue = status;
                return true;
            }
            errorMessage = "Cannot find TP_ST in PDU.";
            return false;
        }
        
        /// <summary>
        /// Coarse bands: up to 0x1F is Delivered, 0x20..0x3F Pending (the centre still tries),
        /// 0x40..0x5F Failed, and anything above counts as Failed.
        /// </summary>
        public static OzDeliveryReport.DeliveryStatusType ParseStatusReport(int value)
        {
            if (value <= 0x1F)
            {
                return OzDeliveryReport.DeliveryStatusType.Delivered;
            }
            else if (value <= 0x3F)
            {
                return OzDeliveryReport.DeliveryStatusType.Pending;
            }
            else if (value <= 0x5F)
            {
                return OzDeliveryReport.DeliveryStatusType.NotDelivered;
            }
            // Reached above 0x5F, e.g. 0x60 or 0xFF, giving the same result as the band before it.
            return OzDeliveryReport.DeliveryStatusType.NotDelivered;
        }
        
        /// <summary>
        /// Writes a representative raw code for each status, which ParseStatusReport maps back to
        /// the same status.
        /// </summary>
        public void SetValue(OzDeliveryReport.DeliveryStatusType status)
        {
            this.EValue = status;
            // A status with no case here leaves IntValue as it was, though EValue has already been
            // set.
            switch (status)
            {
                case OzDeliveryReport.DeliveryStatusType.Delivered :
                    this.IntValue = 0x00;
                    return;
                case OzDeliveryReport.DeliveryStatusType.Pending :
                    this.IntValue = 0x20;
                    return;
                case OzDeliveryReport.DeliveryStatusType.NotDelivered :
                    this.IntValue = 0x49;
                    return;
            }
        }
        
        /// <summary>
        /// Uses the same three codes as the delivery overload, so ParseStatusReport maps them to
        /// Delivered, Pending and NotDelivered.
        /// </summary>
        public void SetValue(OzSubmitReport.SubmitStatusType status)
        {
            this.EValue = status;
            switch (status)
            {
                case OzSubmitReport.SubmitStatusType.Submitted :
                    this.IntValue = 0x00;
                    return;
                case OzSubmitReport.SubmitStatusType.NotYetSubmitted :
                    this.IntValue = 0x20;
                    return;
                case OzSubmitReport.SubmitStatusType.Rejected :
                    this.IntValue = 0x49;
                    return;
            }
        }

        public OzDeliveryReport.DeliveryStatusType GetEnumValue()
        {
            return (OzDeliveryReport.DeliveryStatusType)(object)this.EValue;
        }
    }
}
