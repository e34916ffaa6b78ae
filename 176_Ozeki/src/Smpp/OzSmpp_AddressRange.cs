/*
 * String field for one ESME address or a range of them, read through its
 * OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero base.
 */
namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Address range")]
	public class OzSmpp_AddressRange : OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero
	{
		public OzSmpp_AddressRange()
		{
		}


		public OzSmpp_AddressRange(string value)
		{
			Value = value;
		}


		public override string GetDescription()
		{
			return
				"A single ESME address or a range of ESME addresses served via this SMPP receiver session.";
		}
	}
}
