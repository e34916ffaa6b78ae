namespace Ozeki
{
	//	Tray Icon

#if BROWSER_SENSORS
	public class OzTrayIcon_Snap : OzGPC_BrowserConnectionContainer<FenreRaSnap>
	{

	}
#endif
}
