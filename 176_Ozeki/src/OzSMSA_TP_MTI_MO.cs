namespace Ozeki
{
	using System.Runtime.Serialization;

	[System.Serializable()]
	[DataContract(Name = "OzSMSA_TP_MTI_MO", Namespace = "Ozeki")]
    public class OzSMSA_TP_MTI_MO: OzSMSA_TP_MTI
	{
		[DataMember()]
		public new MTIType_MO Value  { get { return (MTIType_MO)base.Value; } set { base.Value = (OzSMSA_TP_MTI.MTIType)value; } }
		
		/// <summary>
		/// Maps the two-bit wire code; any value outside 0..3 leaves Value unchanged.
		/// </summary>
		public void Parse(int i)
		{
			switch (i) {
				case 0:
					this.Value = MTIType_MO.SMS_DELIVER_REPORT;
					break;
				case 1:
					this.Value = MTIType_MO.SMS_SUBMIT;
					break;
				case 2:
					this.Value = MTIType_MO.SMS_COMMAND;
					break;
				case 3:
					this.Value = MTIType_MO.RESERVED;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Inverse of Parse, e.g. SMS_COMMAND gives 2; an unlisted value falls back to 1, the
		/// submit code.
		/// </summary>
		public int Encode()
		{
			switch (this.Value) {
				case MTIType_MO.SMS_DELIVER_REPORT:
				{
					return 0;
				}
				case MTIType_MO.SMS_SUBMIT:
				{
					return 1;
				}
				case MTIType_MO.SMS_COMMAND:
				{
					return 2;
				}
				case MTIType_MO.RESERVED:
				{
					return 3;
				}
				default:
				{
					return 1;
				}
			}
		}
		
		/// <summary>
		/// These numbers match MTIType values, so Value is kept in the base Value; the wire code is
		/// found only through Parse and Encode.
		/// </summary>
		public enum MTIType_MO
		{
			SMS_DELIVER_REPORT = 0,
			SMS_SUBMIT = 2,
			SMS_COMMAND = 4,
			RESERVED = 6,
		}
    }
}
