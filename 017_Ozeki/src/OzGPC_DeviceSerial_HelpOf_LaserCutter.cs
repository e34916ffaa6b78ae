/*
 * Board help for LaserCutter that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_LaserCutter : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_LaserCutter() : base( OzBoardType.LaserCutter )
		{

		}
	}
}
