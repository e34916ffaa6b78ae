/*
 * Dialog window preset with the Info type icon and an Information title label.
 */
namespace Ozeki
{
	public class OzGPC_DialogWindow_Info : OzGPC_DialogWindow
	{
		public OzGPC_DialogWindow_Info() 
		{
			DialogType = OzDialogType.Info;
            Title = new OzGPC_Label("Information");
        }
	}
}
