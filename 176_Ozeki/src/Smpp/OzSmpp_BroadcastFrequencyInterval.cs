/*
 * String PDU field for the broadcast frequency interval, kept as text rather than a number. The
 * string constructor presets Value, and ToString shows it after a fixed label.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Broadcast frequency interval")]
	public class OzSmpp_BroadcastFrequencyInterval : OzSmpp_PDUFieldString
	{
		public OzSmpp_BroadcastFrequencyInterval()
		{
		}


		public OzSmpp_BroadcastFrequencyInterval(string value)
		{
			Value = value;
		}


		public override string GetDescription()
		{
			return
				"This field indicates the frequency interval at which the broadcasts of a message should be repeated.";
		}


		public override string ToString()
		{
			return "Broadcast frequency interval: " + Value;
		}
	}
}
