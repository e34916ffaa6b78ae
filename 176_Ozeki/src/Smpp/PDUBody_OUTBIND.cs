/*
 * Body of an outbind PDU carrying a system id and then a password, added to Fields in that order.
 * The byte-array constructor does no setup of its own.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_OUTBIND : OzSmpp_PDUSegment
	{
		public OzSmpp_SystemId SystemId { get; set; }
		public OzSmpp_Password Password { get; set; }


		public PDUBody_OUTBIND()
		{
			this.CreateFields();
			this.AddFields();
		}


		public PDUBody_OUTBIND(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}


		public override void CreateFields()
		{
			this.SystemId = new OzSmpp_SystemId();
			this.Password = new OzSmpp_Password();
		}


		public override void AddFields()
		{
			this.Fields.Add(this.SystemId);
			this.Fields.Add(this.Password);
		}
	}
}
