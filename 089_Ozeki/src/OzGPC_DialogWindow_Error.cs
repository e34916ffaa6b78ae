/*
 * Dialog window preset with the Error type icon and an Error title label.
 */
namespace Ozeki
{
	public class OzGPC_DialogWindow_Error : OzGPC_DialogWindow
	{
		public OzGPC_DialogWindow_Error()
		{
			DialogType = OzDialogType.Error;
			Title = new OzGPC_Label("Error");
        }
	}
}
