/*
 * Board help for ArduinoMega2560 that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_ArduinoMega : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_ArduinoMega() : base( OzBoardType.ArduinoMega2560 )
		{

		}
	}
}
