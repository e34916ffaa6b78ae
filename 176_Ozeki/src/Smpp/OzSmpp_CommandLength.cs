/*
 * Four-byte integer PDU field for command_length, with a constructor that presets Value.
 */
using Ozeki.Libs.PDUParsers.Binary;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Command length")]
	public class OzSmpp_CommandLength : OzSmpp_PDUField4ByteInt
	{
		public OzSmpp_CommandLength()
		{
		}


		public OzSmpp_CommandLength(uint value)
		{
			Value = value;
		}
	}
}
