/*
 * Board help for RaspberryPI that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_RaspberryPI3 : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_RaspberryPI3() : base( OzBoardType.RaspberryPI )
		{

		}
	}
}
