/*
 * Response body with no fields of its own; the constructors do nothing beyond the base.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_ENQUIRE_LINK_RESP : OzSmpp_PDUSegment
	{
		public PDUBody_ENQUIRE_LINK_RESP()
		{
		}


		public PDUBody_ENQUIRE_LINK_RESP(byte[] bytes)
			: base(bytes)
		{
		}
	}
}
