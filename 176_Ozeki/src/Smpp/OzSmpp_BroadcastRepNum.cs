/*
 * String PDU field for the requested number of repeated broadcasts, held as text. The string
 * constructor presets Value, and ToString shows it after a label.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Broadcast rep number")]
	public class OzSmpp_BroadcastRepNum : OzSmpp_PDUFieldString
	{
		public OzSmpp_BroadcastRepNum()
		{
		}


		public OzSmpp_BroadcastRepNum(string value)
		{
			Value = value;
		}


		public override string GetDescription()
		{
			return
				"This field indicates the number of repeated broadcasts of a message requested by the submitter.";
		}

		public override string ToString()
		{
			return "Broadcast rep number: " + Value;
		}
	}
}
