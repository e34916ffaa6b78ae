/*
 * Board help for ArduinoUno that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_ArduinoUno : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_ArduinoUno() : base( OzBoardType.ArduinoUno )
		{

		}
	}
}
