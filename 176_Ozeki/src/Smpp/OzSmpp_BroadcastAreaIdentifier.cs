/*
 * String PDU field for the broadcast area identifier. The string constructor presets Value, and
 * ToString puts a label before it, so an empty Value prints only the label.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Broadcast Area Identifier")]
	public class OzSmpp_BroadcastAreaIdentifier : OzSmpp_PDUFieldString
	{
		public OzSmpp_BroadcastAreaIdentifier()
		{
		}


		public OzSmpp_BroadcastAreaIdentifier(string value)
		{
			Value = value;
		}


		public override string GetDescription()
		{
			return "Identifies the target Broadcast Area(s) for the requested message broadcast.";
		}


		public override string ToString()
		{
			return "Broadcast area identifier: " + Value;
		}
	}
}
