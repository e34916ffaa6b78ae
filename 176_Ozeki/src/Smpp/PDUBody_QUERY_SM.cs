/*
 * Body of a query_sm PDU: a message id followed by a nested source address segment, which carries
 * its own TON, NPI and address fields.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_QUERY_SM : OzSmpp_PDUSegment
	{
		public OzSmpp_MessageId MessageId { get; set; }
		public OzSmpp_Address SourceAddr { get; set; }


		public PDUBody_QUERY_SM()
		{
			CreateFields();
			AddFields();
		}


		public PDUBody_QUERY_SM(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}


		public override void CreateFields()
		{
			MessageId = new OzSmpp_MessageId();
			SourceAddr = new OzSmpp_Address();
		}


		public override void AddFields()
		{
			Fields.Add(MessageId);
			Fields.Add(SourceAddr);
		}
	}
}
