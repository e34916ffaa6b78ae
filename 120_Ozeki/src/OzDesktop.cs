/*
 * Models one user's desktop: screen and layout metrics plus a per-user shortcut manager, created
 * from the user's ID. The shortcut manager exists only after Init, which runs from the user-name
 * constructor or when a stored desktop is loaded. Shortcut lookups lock on that manager and match
 * shortcuts by Name. Manager updates are re-raised as OnRestore, and additions can be announced
 * through OnAddShortcut.
 */
namespace Ozeki;

using System.Runtime.Serialization;

using System.Linq;

/// <summary>
/// Carries the shortcut that was just added to a desktop, for OnAddShortcut listeners.
/// </summary>
public class OzDesktopShorcutAddEventArgs : EventArgs
{
	public OzDesktopShortcut Shortcut { get; private set; }

	public OzDesktopShorcutAddEventArgs(OzDesktopShortcut shortcut)
	{
		Shortcut = shortcut;
	}
}

[DataContract(Name = "OzDesktop", Namespace = "Ozeki")]
public class OzDesktop : OzManagedItem
{
	/// <summary>
	/// Null until Init runs; every method that locks or enumerates it depends on that.
	/// </summary>
	public OzDesktopShortcutManager DesktopShortcutManager;

	[DataMember]
	public int Width;

	[DataMember]
	public int Height;

	[DataMember]
	public int ScreenWidth;

	[DataMember]
	public int ScreenHeight;

	[DataMember]
	public int MobilScreenWidth;

	[DataMember]
	public int MobilScreenHeight;

	[DataMember]
	public double MaxIconsPerRow;

	[DataMember]
	public double MaxIconsPerColumn;

	[DataMember]
	public int RecycleBinX;

	[DataMember]
	public int RecycleBinY;

    public event EventHandler<OzEventArgs<OzDesktopShortcut>> OnRestore;

	public event EventHandler<OzDesktopShorcutAddEventArgs> OnAddShortcut;

	/// <summary>
	/// Used when loading a stored desktop; Init then runs from InitLoadedOrCreated.
	/// </summary>
	public OzDesktop()
	{
	}

	public OzDesktop(string userName)
	{
		SetID(userName);
		Init();
	}

	protected override void InitLoadedOrCreated(OzCreateAction createAction)
	{
		base.InitLoadedOrCreated(createAction);
		// A newly created item is set up by the user-name constructor, so only the Loaded path
		// needs Init here.
		if (createAction == OzCreateAction.Loaded)
		{
			Init();
		}
	}

	private void Init()
	{
		DesktopShortcutManager = new OzDesktopShortcutManager(base.ID);
		DesktopShortcutManager.OnItemUpdated += FilesItem_OnItemUpdated;
	}

	/// <summary>
	/// Forwards every item update of the shortcut manager, with the same arguments, as OnRestore.
	/// </summary>
	private void FilesItem_OnItemUpdated(object sender, OzEventArgs<OzDesktopShortcut> e)
	{
        OnRestore.Raise(this, e);
    }

	/// <summary>
	/// Names act as the unique key: a shortcut whose Name is already present is silently ignored
	/// and no event is raised.
	/// </summary>
	public void AddShortCut(OzDesktopShortcut shortcut, bool raiseEvent = false)
	{
		lock (DesktopShortcutManager)
		{
			foreach (OzDesktopShortcut item in DesktopShortcutManager)
			{
				// Plain string equality, so names differing only in case count as different
				// shortcuts.
				if (item.Name == shortcut.Name)
				{
					return;
				}
			}
			DesktopShortcutManager.Add(shortcut);
			if (raiseEvent)
			{
				OnAddShortcut.Raise(this, new OzDesktopShorcutAddEventArgs(shortcut));
            }
        }
    }

	/// <summary>
	/// Returns a separate list, so callers can use List methods such as Exists without enumerating
	/// the manager itself.
	/// </summary>
	public List<OzDesktopShortcut> FilesCopy => DesktopShortcutManager.ToList();

	public bool Contains(OzDesktopShortcut shortcut)
	{
		lock (DesktopShortcutManager)
		{
			foreach (OzDesktopShortcut item in DesktopShortcutManager)
			{
				if (item.Name == shortcut.Name)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Returns the first shortcut whose Name equals the label exactly, or null when none matches.
	/// </summary>
	public OzDesktopShortcut GetShortcut(string label)
	{
		lock (DesktopShortcutManager)
		{
			foreach (OzDesktopShortcut item in DesktopShortcutManager)
			{
				if (item.Name == label)
				{
					return item;
				}
			}
			return null;
		}
	}

	public void Reset()
	{
		lock (DesktopShortcutManager)
		{
			DesktopShortcutManager.Clear(true, true);
		}
	}

	/// <summary>
	/// Unhooks the handler that Init attached; the null check covers a desktop that was never
	/// initialised.
	/// </summary>
	protected override void SafeDispose()
	{
		if (DesktopShortcutManager != null)
		{
			DesktopShortcutManager.OnItemUpdated -= FilesItem_OnItemUpdated;
		}
	}
}
