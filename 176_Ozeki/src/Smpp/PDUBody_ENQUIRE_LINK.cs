/*
 * Body segment with no fields of its own; both constructors only defer to the base.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_ENQUIRE_LINK : OzSmpp_PDUSegment
	{
		public PDUBody_ENQUIRE_LINK()
		{
		}


		public PDUBody_ENQUIRE_LINK(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}
	}
}
