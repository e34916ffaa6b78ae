/*
 * Renders a desktop shortcut as an icon with a right-side context menu. Delete is always offered,
 * and Move only on mobile devices. Menu item clicks are surfaced through MenuItemOnClick. Dispose
 * unhooks and releases the hyperlink and the menu items.
 */
namespace Ozeki;

public class OzGPC_DesktopIcon : OzGPC_ContextMenuList
{
    protected OzGPC _move;

	protected OzGPC _delete;

	protected OzGPC_AppHyperlink _hyperlink;

	/// <summary>
	/// Reads the label shown under the icon, or an empty string when the icon has no hyperlink or
	/// label.
	/// </summary>
	public string FileName
	{
		get
		{
			if (_hyperlink == null || _hyperlink.IconLabel == null)
			{
				return string.Empty;
			}
			return _hyperlink.IconLabel.Text;
		}
	}

    public bool IsRecBin { get; protected set; }

	public event EventHandler<OzAjaxUpdateArgs> MenuItemOnClick;

	/// <summary>
	/// Protected so subclasses such as the recycle bin can build their own hyperlink and menu.
	/// </summary>
	protected OzGPC_DesktopIcon()
	{
		base.AddClass("OzDesktopContext");
	}

	public OzGPC_DesktopIcon(OzDesktopShortcut file, bool isMobileDevice)
		: this()
	{
		OzGPC_ContextMenu oz_GPC_ContextMenu = new OzGPC_ContextMenu("Setups");
		_hyperlink = CreateIcon(file);
		_delete = CreateDeleteButton(_hyperlink.ID, oz_GPC_ContextMenu);
		// Move is added only on mobile devices, so _move stays null otherwise; MenuItemDispose
		// allows for that.
		if (isMobileDevice)
		{
			_move = CreateMoveButton(_hyperlink.ID, oz_GPC_ContextMenu);
		}
		Setups(_hyperlink, oz_GPC_ContextMenu, menuIsLeft: false);
	}

	protected OzGPC CreateDeleteButton(string listID, OzGPC_ContextMenu menu)
	{
		OzGPC_ContextMenuItem oz_GPC_ContextMenuItem = AddContextMenuItem("OzTaskButtonClose.svg", "Delete", menu, listID);
		oz_GPC_ContextMenuItem.JS.OnClick += JS_OnClick;
		return oz_GPC_ContextMenuItem;
	}

	protected OzGPC CreateMoveButton(string listID, OzGPC_ContextMenu menu)
	{
		OzGPC_ContextMenuItem oz_GPC_ContextMenuItem = AddContextMenuItem("oz-shortcut-move.svg", "Move", menu, listID);
		oz_GPC_ContextMenuItem.JS.OnClick += JS_OnClick;
		return oz_GPC_ContextMenuItem;
	}

	/// <summary>
	/// Builds a menu row of icon and label. When a list ID is given, the click first runs the
	/// client-side GetTdIDByListID lookup instead of the default request.
	/// </summary>
	protected static OzGPC_ContextMenuItem AddContextMenuItem(string iconPath, string label, OzGPC_ContextMenu menu, string listID = null)
	{
		OzGPC_List oz_GPC_List = new OzGPC_List();
		oz_GPC_List.Orientation = OzListItemType.Horizontal;
		oz_GPC_List.ItemDistance = "5px";
		oz_GPC_List.CSS.Box.AlignItems = BoxAlignItems.Center;
		oz_GPC_List.CSSUpdate();
		OzGPC_Image oz_GPC_Image = new OzGPC_Image(iconPath);
		oz_GPC_Image.AddClass("OzDesktopContextIcon");
		oz_GPC_List.Add(oz_GPC_Image);
		oz_GPC_List.Add_Label(label, "auto", "auto", OzGPC_Label.ContentMode.Text);
		OzGPC_ContextMenuItem oz_GPC_ContextMenuItem = menu.AddMenuItem(oz_GPC_List);
		// Tags the item with its lower-cased label without spaces, for example Empty Recycle Bin
		// becomes emptyrecyclebin.
		oz_GPC_ContextMenuItem.CustomData = label.ToLower().Replace(" ", string.Empty);
		if (string.IsNullOrEmpty(listID))
		{
			return oz_GPC_ContextMenuItem;
		}
		oz_GPC_ContextMenuItem.JS.Script.OnClick.Function.Custom += " GetTdIDByListID(this, '" + listID + "');";
        oz_GPC_ContextMenuItem.JS.Script.OnClick.Function.SendDefault = false;
        return oz_GPC_ContextMenuItem;
	}

	protected static OzGPC_AppHyperlink CreateIcon(OzDesktopShortcut shortCut)
	{
		return new OzGPC_AppHyperlink(shortCut);
    }

	/// <summary>
	/// Re-raises with the clicked menu item as sender, so listeners can tell Delete from Move.
	/// </summary>
	private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
	{
		this.MenuItemOnClick.Raise(sender, e);
	}

	protected void MenuItemDispose(OzGPC menuItem)
	{
		if (menuItem == null)
		{
			return;
		}
		if (menuItem.JS != null)
		{
			menuItem.JS.OnClick -= JS_OnClick;
		}
		menuItem.Dispose();
		menuItem = null;
	}

	/// <summary>
	/// The IsDisposed check is repeated inside the lock so two concurrent calls do not both release
	/// the same children.
	/// </summary>
	public override void Dispose()
	{
		if (base.IsDisposed)
		{
			return;
		}
		lock (SYNC)
		{
			if (base.IsDisposed)
			{
				return;
			}
			if (_hyperlink != null)
			{
				_hyperlink.Dispose();
				_hyperlink = null;
			}
			MenuItemDispose(_move);
			MenuItemDispose(_delete);
			base.Dispose();
		}
	}
}
