/*
 * Dialog window preset with the Warning type icon and a Warning title label.
 */
namespace Ozeki
{
	public class OzGPC_DialogWindow_Warning : OzGPC_DialogWindow
	{
		public OzGPC_DialogWindow_Warning() 
		{
			DialogType = OzDialogType.Warning;
            Title = new OzGPC_Label("Warning");
        }
    }
}
