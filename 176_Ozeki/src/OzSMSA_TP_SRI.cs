/*
 * Holds the Status Report Indication flag; Value has no storage of its own and is computed from
 * the inherited BoolValue, so Parse, Decode and serialization all end up in BoolValue.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_SRI", Namespace = "Ozeki")]
    public class OzSMSA_TP_SRI : OzSMSA_1Bit
	{
		/// <summary>
		/// True maps to SRI_Present and false to SRI_NotPresent; the enum numbers (Present 0,
		/// NotPresent 1) are not the bit values, which Encode gives as 1 and 0.
		/// </summary>
		[DataMember()]
		public SRIType Value {
			get {
				if (this.BoolValue == false) 
				{
					return SRIType.SRI_NotPresent;
				}
				
				return SRIType.SRI_Present;
			}
			set {
				if (value == SRIType.SRI_Present)
				{
					this.BoolValue = true;
				}
				else
				{
					this.BoolValue = false;
				}
			}
		}
		/// <summary>
		/// Any nonzero i counts as present, e.g. Parse(0x20).
		/// </summary>
		public override void Parse(int i)
		{
			if (i == 0)
			{
				this.Value = SRIType.SRI_NotPresent;
			}
			else
			{
				this.Value = SRIType.SRI_Present;
			}
		}
		
		public override int Encode()
		{
			if ((this.Value == SRIType.SRI_Present))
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
			// Uses bit 0x20 of the first octet; TP-MMS reads bit 0x04.
			switch ((pdu[0] & 0x20))
			{
				case 0:
					this.Value = SRIType.SRI_NotPresent;
					return true;
				case 0x20:
					this.Value = SRIType.SRI_Present;
					return true;
				default:
					return false;
			}
		}

		public override string ToString()
		{
			return OzA_NiceTypeName.Get(this.Value);
		}

		public override string GetDescription()
		{
			return "Status Report Indication";
		}
		public enum SRIType
		{
			[OzA_NiceTypeName("SRI present")]SRI_Present = 0,
			[OzA_NiceTypeName("SRI not present")]SRI_NotPresent = 1
		}
    }
}
