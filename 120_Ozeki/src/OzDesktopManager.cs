/*
 * Single process-wide manager for desktops. Its construction registers it as the default manager
 * for OzDesktop and sets up file-system persistence under FileSystem/Desktop. AllUpdate writes a
 * desktop and all its shortcuts back to storage.
 */
namespace Ozeki;

public class OzDesktopManager : OzItemManager<OzDesktop>
{
	private static OzDesktopManager _instance;

	private static readonly object _sync = new();

	public static OzDesktopManager Instance
	{
		get
		{
			// Double-checked locking: the outer test avoids taking _sync once the instance exists,
			// and the inner test stops two threads from each creating one.
			if (_instance == null)
			{
				lock (_sync)
				{
					if (_instance == null)
					{
						_instance = new OzDesktopManager();
					}
				}
			}
			return _instance;
		}
	}

	private OzDesktopManager()
	{
		OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzDesktop), this, true);
		// Stores desktops under FileSystem/Desktop with file names prefixed Desktop_.
		MakePersistent("FileSystem", "Desktop", "Desktop_");
	}

	public void AllUpdate(OzDesktop desktop)
	{
		if (desktop == null)
		{
			return;
		}

		// Locks the desktop first and then its shortcut manager; any other code taking both locks
		// has to use the same order to avoid deadlock.
		lock (desktop)
		{
			OzDesktopShortcutManager desktopShortcutManager = desktop.DesktopShortcutManager;
			lock (desktopShortcutManager)
			{
				IEnumerable<OzDesktopShortcut> items = desktopShortcutManager.Select().Query();

				foreach (OzDesktopShortcut item in items)
				{
					// Shortcuts are saved before the desktop itself, and raiseEvent false
					// keeps these writes from raising update events.
					desktopShortcutManager.MasterUpdate(item, raiseEvent: false);
				}
			}
			MasterUpdate(desktop, raiseEvent: false);
		}
	}
}
