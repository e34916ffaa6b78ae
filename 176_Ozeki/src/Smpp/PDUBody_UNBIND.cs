/*
 * Body segment with no fields of its own; both constructors only defer to the base.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_UNBIND : OzSmpp_PDUSegment
	{
		public PDUBody_UNBIND()
		{
		}


		public PDUBody_UNBIND(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}
	}
}
