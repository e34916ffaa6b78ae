/*
 * Decodes the mobile-terminated message type: the string Decode masks the first PDU character to
 * its low two bits and passes that to the byte Decode, which maps 0..3 onto MTIType; IntValue maps
 * back.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_MTI_MT", Namespace = "Ozeki")]
    public class OzSMSA_TP_MTI_MT: OzSMSA_TP_MTI
	{		
		public override bool Decode(byte[] bytes, ref string errorMessage)
		{
			// Only bytes[0] is read; values above 3 fail with the error text, which the string
			// path never produces.
			switch (bytes[0])
			{
				case 0:
					this.Value = OzSMSA_TP_MTI.MTIType.SMS_DELIVER; 
					return true;
				case 1:
					this.Value = OzSMSA_TP_MTI.MTIType.SMS_SUBMIT_REPORT; 
					return true;
				case 2:
					this.Value = OzSMSA_TP_MTI.MTIType.SMS_STATUS_REPORT; 
					return true;
				case 3:
					this.Value = OzSMSA_TP_MTI.MTIType.RESERVED; 
					return true;
				default:
					errorMessage = "Unknown message type identifier in PDU.";
					return false;
			}
		}
		
		public int IntValue
		{
			get {
				if (this.Value == OzSMSA_TP_MTI.MTIType.SMS_DELIVER)
				{
					return 0;
				}

				if (this.Value == OzSMSA_TP_MTI.MTIType.SMS_SUBMIT_REPORT) 
				{
					return 1;
				}

				if (this.Value == OzSMSA_TP_MTI.MTIType.SMS_STATUS_REPORT)
				{
					return 2;
				}

				if (this.Value == OzSMSA_TP_MTI.MTIType.RESERVED) 
				{
					return 3;
				}
				// Types outside the four, such as SMS_SUBMIT, fall back to 0, the same code as
				// SMS_DELIVER.
				return 0;
			}
		}
		
		public override bool Decode(ref string pdu, ref string errorMessage)
		{
			// Example: first character 0x06 gives 0x06 & 3 = 2, so Value becomes
			// SMS_STATUS_REPORT; the character stays in pdu.
			return Decode(new byte[]{((byte)((pdu[0] & 3)))}, ref errorMessage);
		}

		public override string ToString()
		{
			return OzA_NiceTypeName.Get(this.Value);
		}
	}
} 
