/*
 * Body segment that declares no fields; the constructors only call the base.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_GENERIC_NACK : OzSmpp_PDUSegment
	{
		public PDUBody_GENERIC_NACK()
		{
		}


		public PDUBody_GENERIC_NACK(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}
	}
}
