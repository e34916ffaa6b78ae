/*
 * Holds the User Data Header Indicator as a three-state UDHIType field; BoolValue, Parse, Encode
 * and Decode convert between it and a single bit, with Decode reading 0x40 of the first character.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_UDHI", Namespace = "Ozeki")]
	[OzA_Description("User Data Header Indicator")]
    public class OzSMSA_TP_UDHI : OzSMSA_1Bit
	{
		/// <summary>
		/// Within this class only direct assignment yields UDH_PresenceUnknown; the setter, Parse
		/// and Decode produce only Present or NotPresent.
		/// </summary>
		[DataMember()]
		public UDHIType Value = UDHIType.UDH_NotPresent;	
		
		public enum UDHIType
		{
			/// <summary>
			/// Enum numbers are not bit values: UDH_Present is 0 but encodes as 1.
			/// </summary>
			[OzA_NiceTypeName("UDH present")]UDH_Present = 0,
			[OzA_NiceTypeName("UDH notpresent")]UDH_NotPresent = 1,
			[OzA_NiceTypeName("UDH presence unknown")]UDH_PresenceUnknown = 2,
		}
		
		public override bool BoolValue
		{
			get
			{
				// Unknown presence reads as false here and encodes as 0, the same as NotPresent.
				if (this.Value == OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent || this.Value == OzSMSA_TP_UDHI.UDHIType.UDH_PresenceUnknown)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (value)
				{
					this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
				}
				else
				{
					this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;
				}
			}
		}
		
		public override void Parse(int udhind)
		{
			if (udhind == 0)
			{
				this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;
			}
			else
			{
				this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
			}
		}
		
		public override int Encode()
		{
			if (this.Value == OzSMSA_TP_UDHI.UDHIType.UDH_Present)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
		
		public override bool Decode(ref string pdu, ref string errorMessage)
		{
			switch ((pdu[0] & 0x40))
			{
				case 0:
					this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;
					return true;
				case 0x40:
					this.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
					return true;
				default:
					return false;
			}
		}

		public override string ToString()
		{
			return OzA_NiceTypeName.Get(this.Value);
		}
	}
}
