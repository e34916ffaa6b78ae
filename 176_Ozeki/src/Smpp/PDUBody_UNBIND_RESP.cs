/*
 * Response body with no fields of its own; the constructors do nothing beyond the base.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_UNBIND_RESP : OzSmpp_PDUSegment
	{
		public PDUBody_UNBIND_RESP()
		{
		}


		public PDUBody_UNBIND_RESP(byte[] bytes)
			: base(bytes)
		{
		}
	}
}
