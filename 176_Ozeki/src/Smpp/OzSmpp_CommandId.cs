/*
 * Four-byte enum field holding the SMPP command_id, with a typed EValue over the base value and a
 * check for response commands.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Command Id")]
	public class OzSmpp_CommandId : OzSmpp_PDUFieldEnum4Bytes
	{
		public Name EValue
		{
			get { return (Name) base.EValue; }

			set { base.EValue = value; }
		}

		/// <summary>
		/// Each response id is its request id with the top bit 0x80000000 set: submit_sm is 0x4 and
		/// submit_sm_resp is 0x80000004. generic_nack is that bit alone.
		/// </summary>
		public enum Name : uint
		{
			bind_receiver = 0x00000001,
			bind_receiver_resp = 0x80000001,
			bind_transmitter = 0x00000002,
			bind_transmitter_resp = 0x80000002,
			query_sm = 0x00000003,
			query_sm_resp = 0x80000003,
			submit_sm = 0x00000004,
			submit_sm_resp = 0x80000004,
			deliver_sm = 0x00000005,
			deliver_sm_resp = 0x80000005,
			unbind = 0x00000006,
			unbind_resp = 0x80000006,
			replace_sm = 0x00000007,
			replace_sm_resp = 0x80000007,
			cancel_sm = 0x00000008,
			cancel_sm_resp = 0x80000008,
			bind_transceiver = 0x00000009,
			bind_transceiver_resp = 0x80000009,
			outbind = 0x0000000B,
			enquire_link = 0x00000015,
			enquire_link_resp = 0x80000015,
			submit_multi = 0x00000021,
			submit_multi_resp = 0x80000021,
			alert_notification = 0x00000102,
			data_sm = 0x00000103,
			data_sm_resp = 0x80000103,
			broadcast_sm = 0x00000111,
			broadcast_sm_resp = 0x80000111,
			query_broadcast_sm = 0x00000112,
			query_broadcast_sm_resp = 0x80000112,
			cancel_broadcast_sm = 0x00000113,
			cancel_broadcast_sm_resp = 0x80000113,
			generic_nack = 0x80000000,
			undefined = 0x00000000
		}


		public OzSmpp_CommandId()
		{
			PossibleValues = typeof (Name);
		}


		public OzSmpp_CommandId(Name name)
		{
			EValue = name;
		}


		/// <summary>
		/// True when the top bit is set. 0x80000004 gives true, 0x00000004 gives false, and
		/// generic_nack, 0x80000000, also counts as a response.
		/// </summary>
		public bool IsResp
		{
			get { return (Value >= 0x80000000); }
		}
	}
}
