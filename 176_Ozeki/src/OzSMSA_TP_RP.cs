/*
 * Holds the Reply Path flag as a PathType in its own Value field, which hides the base member;
 * BoolValue, Parse, Encode and Decode all read and write that field, so it is the single store for
 * this flag.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[OzA_Description("Reply Path")]
	[DataContract(Name = "OzSMSA_TP_RP", Namespace = "Ozeki")]
    public class OzSMSA_TP_RP : OzSMSA_1Bit
	{
		[DataMember()]
		public new PathType Value;
		
		public enum PathType
		{
			[OzA_NiceTypeName("Not present")] NotPresent = 0,
			[OzA_NiceTypeName("Present")] Present = 1,			    
		}
		
		public override bool BoolValue
		{
			get
			{
					return this.Value == PathType.Present;
			}
			set
			{
				if (value)
				{
					this.Value = OzSMSA_TP_RP.PathType.Present;
				}
				else
				{
					this.Value = OzSMSA_TP_RP.PathType.NotPresent;
				}
			}
		}
		
		public override void Parse(int RP)
		{
			if (RP == 0)
			{
				this.Value = OzSMSA_TP_RP.PathType.NotPresent;
			}
			else
			{
				this.Value = OzSMSA_TP_RP.PathType.Present;
			}
		}
		
		public override int Encode()
		{
			if (this.Value == OzSMSA_TP_RP.PathType.Present)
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
			// Reads bit 0x80 of the first character without removing it; the mask gives only 0 or
			// 128.
			switch ((pdu[0] & 0x80))
			{
				case 0:
					this.Value = OzSMSA_TP_RP.PathType.NotPresent;
					return true;
				case 128:
					this.Value = OzSMSA_TP_RP.PathType.Present;
					return true;
				default:
					return false;
			}
		}
		public OzSMSA_TP_RP() :
				base()
		{
			// Runs after base(), leaving a new field at NotPresent, which encodes as 0.
			this.Value = OzSMSA_TP_RP.PathType.NotPresent;
		}

		public override string ToString()
		{
			return OzA_NiceTypeName.Get(this.Value);
		}
	}
}
