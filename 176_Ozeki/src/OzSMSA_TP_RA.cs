/*
 * Reads a recipient address from the PDU: a digit-count character, then enough units for the
 * packed digits plus one extra, decoded into Address.
 */
namespace Ozeki
{
	using System;
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_RA", Namespace = "Ozeki")]
    public class OzSMSA_TP_RA : OzSMSA_TP_OA
	{
		public override bool Decode(ref string pdu, ref string errorMessage)
		{
			int numberLength = 0;
			if (pdu.Length > 1)
			{
				numberLength = CyneTraStrings.ChopChar(ref pdu);
			}
			else 
			{
				errorMessage = "Cannot find phone number length byte in PDU.";
				return false;
			}
			// Example: 11 digits gives Math.Ceiling(5.5) = 6, plus 1, so 7 units are taken.
			int realLength = (int)Math.Ceiling(numberLength/2.0) + 1;
			// Strictly more than realLength must remain; otherwise the length character is already
			// consumed and the error below is returned.
			if (pdu.Length > realLength)
			{
				string encodedPhoneNumber = CyneTraStrings.ChopBytes(ref pdu, realLength); 
                this.Address = CyneTraSms.DecodePhoneNumber(numberLength, encodedPhoneNumber);
				return true;
			}

            errorMessage = "Invalid phone number format in PDU.";
			return false;

		}

        public override string GetDescription()
        {
            return "Recipient Address";
        }
    }
}
