/*
 * String PDU field for the broadcast content type. The string constructor presets Value, and
 * ToString shows that value after a fixed label.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Broadcast content type")]
	public class OzSmpp_BroadcastContentType : OzSmpp_PDUFieldString
	{
		public OzSmpp_BroadcastContentType()
		{
		}


		public OzSmpp_BroadcastContentType(string value)
		{
			Value = value;
		}


		public override string GetDescription()
		{
			return "Specifies the content type of the message";
		}

		public override string ToString()
		{
			return "Broadcast content type: " + Value;
		}
	}
}
