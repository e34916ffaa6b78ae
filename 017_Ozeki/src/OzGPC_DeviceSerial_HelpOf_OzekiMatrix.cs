/*
 * Board help for OzekiMatrix that uses every default of the base class.
 */
namespace Ozeki
{
	public class OzGPC_DeviceSerial_HelpOf_OzekiMatrix : OzGPC_DeviceSerial_HelpOfBoard
	{
		public OzGPC_DeviceSerial_HelpOf_OzekiMatrix() : base( OzBoardType.OzekiMatrix )
		{

		}
	}
}
