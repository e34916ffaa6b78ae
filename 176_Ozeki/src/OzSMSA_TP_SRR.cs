/*
 * Holds the Status Report Request flag, computed from the inherited BoolValue as OzSMSA_TP_SRI
 * does; Decode reads bit 32 (0x20) of the first character without consuming it.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_SRR", Namespace = "Ozeki")]
    public class OzSMSA_TP_SRR : OzSMSA_1Bit
	{
		/// <summary>
		/// The enum numbers are reversed from the bit: SRR_Requested is 0 but is stored as
		/// BoolValue true and encoded as 1.
		/// </summary>
		[DataMember()]
		public SRRType Value {
			get {
				if (this.BoolValue == false) 
				{
					return SRRType.SRR_NotRequested;
				}
				
				return SRRType.SRR_Requested;
			}
			
			set {
				if (value == SRRType.SRR_Requested)
				{
					this.BoolValue = true;
	            } else {
			
					this.BoolValue = false;
				}
			}
		}
		/// <summary>
		/// Any nonzero i means requested.
		/// </summary>
		public override void Parse(int i)
		{
			if (i == 0)
			{
				this.Value = SRRType.SRR_NotRequested;
			}
			else
			{
				this.Value = SRRType.SRR_Requested;
			}
		}
		
		public override int Encode()
		{
			if ((this.Value == SRRType.SRR_Requested))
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
			// Example: first character 0x31 gives 0x31 & 32 = 32, so Value becomes SRR_Requested.
			switch ((pdu[0] & 32))
			{
				case 0:
					this.Value = SRRType.SRR_NotRequested;
					return true;
				case 32:
					this.Value = SRRType.SRR_Requested;
					return true;
				default:
					return false;
			}
		}

		public override string GetDescription()
		{
			return "Status Report Request";
		}
		public override string ToString()
		{
			return OzA_NiceTypeName.Get(this.Value);
		}

		public enum SRRType
		{
			[OzA_NiceTypeName("SRR requested")]SRR_Requested = 0,
			[OzA_NiceTypeName("SRR not requested")]SRR_NotRequested = 1
		}
    }
}
