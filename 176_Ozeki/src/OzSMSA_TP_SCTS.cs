/*
 * Decodes the service centre timestamp: seven units are cut from the PDU and converted by
 * DecodeDateTime into the date Value, with the time-zone offset it reports kept in SentTimeZone.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_SCTS", Namespace="Ozeki")]
    public class OzSMSA_TP_SCTS : OzSMSA_Date
    {
        // Public properties
        public TimeSpan SentTimeZone { get; set; }
        
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            // More than seven must remain, so a PDU of exactly seven units fails with the error
            // below.
            if (pdu.Length > 7)
            {
                string octets = CyneTraStrings.ChopBytes(ref pdu, 7);
                TimeSpan result;
                this.Value = CyneTraStrings.DecodeDateTime(octets, out result);
                this.SentTimeZone = result;
                return true;
            }
            errorMessage = "Cannot find service center timestamp in PDU.";
            return false;
        }
        
        public override string GetDescription()
        {
            return "Service Centre Time Stamp";
        }
    }
}
