/*
 * Board help for ArduinoNano that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_ArduinoNano : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_ArduinoNano() : base( OzBoardType.ArduinoNano )
		{

		}
	}
}
