namespace Ozeki
{
	//	Tray Icon

	public class OzTrayIcon_Snap : OzGPC_BrowserConnectionContainer<FenreRaSnap>
	{

	}
}
