/*
 * Holds a one-byte message reference: a new instance starts with a random byte, and Decode
 * replaces it with the next character taken off the PDU, also keeping its decimal text in
 * StringValue.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_MR", Namespace="Ozeki")]
    public class OzSMSA_TP_MR : OzSMSA_1Byte
    {
        [DataMember()]
        public string StringValue;
        
        public OzSMSA_TP_MR()
        {
            // A freshly built field carries this random reference until Decode or a caller sets
            // Value.
            this.Value = ((byte)(OzRandomProvider.Instance.GetNext(0, 255)));
        }
        
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            // More than one character must remain, so a one-character pdu fails with the error
            // text below.
            if (pdu.Length > 1)
            {
                this.Value = ((byte)(CyneTraStrings.ChopChar(ref pdu)));
                // Decimal text of the byte, e.g. Value 17 gives "17".
                this.StringValue = this.Value.ToString();
                return true;
            }
            else
            {
                errorMessage = "Cannot find TP_MR in PDU.";
                return false;
            }
        }
        
        public override string GetDescription()
        {
            return "Message Reference";
        }
    }
}
