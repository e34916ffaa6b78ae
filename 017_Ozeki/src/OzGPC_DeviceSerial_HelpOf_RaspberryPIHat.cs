/*
 * Board help for RaspberryPIHat that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_RaspberryPIHat : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_RaspberryPIHat() : base( OzBoardType.RaspberryPIHat )
		{

		}
	}
}
