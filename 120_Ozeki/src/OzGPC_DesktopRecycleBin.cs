/*
 * Displays the recycle bin as a desktop icon whose image switches between empty and filled trash
 * depending on whether any shortcut is marked deleted. Opening it navigates to the page addressed
 * by ?a=RecycleBin, by double click on desktop systems, by single click on Android and iOS, or
 * from the Open menu item. The Empty Recycle Bin item removes all deleted shortcuts on the server
 * and plays a sound. The icon state is rechecked when shortcuts are deleted and when the bin is
 * emptied.
 */
namespace Ozeki;

public class OzGPC_DesktopRecycleBin : OzGPC_DesktopIcon
{
	private OzDesktop _desktop;

	private const string EMPTY_TRASH = "empty_trash.png";

    private const string FILLED_TRASH = "filled_trash.png";

    private bool _isFilledRecycleBin;

	private OzGPC _emptyRecycleBinButton;

    private OzGPC _recycleBinOpenButton;

	public const string RECBIN_LABEL_TEXT = "Recycle Bin";

    public OzDesktopShortcut Shortcut { get; protected set; }

    public OzGPC_DesktopRecycleBin(OzDesktop desktop, bool isMobileDevice)
	{
		_desktop = desktop;
		// Subscribes before the first icon check, so deletions from here on update the icon;
		// Dispose removes this handler.
		_desktop.DesktopShortcutManager.OnItemDeleted += FilesItem_OnItemDeleted;
        // An in-memory shortcut only; it is never added to the shortcut manager. Computing SRC
        // also sets _isFilledRecycleBin.
        Shortcut = new OzDesktopShortcut
        {
            Name = RECBIN_LABEL_TEXT,
            SRC = GetRecycleBinIcon()
        };
        IsRecBin = true;
		_hyperlink = CreateIcon(Shortcut);
		// The suffix keeps this hyperlink's element ID apart from ordinary desktop icons.
		_hyperlink.ID += "_RecycleBin";
		_hyperlink.Tag = "div";

		string script = "?a=" + OzHttpUtility.UrlEncode("RecycleBin");
		// On desktop systems the single-click handler is replaced by a double-click one; both
		// variants navigate in the browser and skip the default server request.
		if (!CyneTraWindows.IsRunningOnAndroid() && !CyneTraWindows.IsRunningOniOS())
		{
			_hyperlink.JS.Script.RemoveScript(OzScriptType.OnClick);
			_hyperlink.JS.Script.InitScript(OzScriptType.OnDoubleClick);
            _hyperlink.JS.Script.OnDoubleClick.Function.Custom = "window.location.href='" + script + "'";
			_hyperlink.JS.Script.OnDoubleClick.Function.IsStopPropagation = true;
            _hyperlink.JS.Script.OnDoubleClick.Function.SendDefault = false;
        }
        else
        {
			_hyperlink.JS.Script.OnClick.Function.Custom = "window.location.href='" + script + "'";
            _hyperlink.JS.Script.OnClick.Function.IsStopPropagation = true;
            _hyperlink.JS.Script.OnClick.Function.SendDefault = false;
        }

        // This menu gets no Delete item, unlike ordinary desktop icons.
        OzGPC_ContextMenu menu = new OzGPC_ContextMenu("Setups");
		_recycleBinOpenButton = AddContextMenuItem("oz-shortcut-open.svg", "Open", menu);
		_recycleBinOpenButton.JS.Script.OnClick.Function.Custom = "window.location.href='" + script + "'";
		_recycleBinOpenButton.JS.Script.OnClick.Function.IsStopPropagation = true;
		_recycleBinOpenButton.JS.Script.OnClick.Function.SendDefault = false;

		_emptyRecycleBinButton = AddContextMenuItem("oz-rubbish-bin.svg", "Empty Recycle Bin", menu);
		_emptyRecycleBinButton.JS.Script.OnClick.Function.Custom = "CallOnClick(this);";
		// Handled on the server by DeleteAllDeletedFile rather than through MenuItemOnClick.
		_emptyRecycleBinButton.JS.OnClick += DeleteAllDeletedFile;

		if (isMobileDevice)
		{
			_move = CreateMoveButton(_hyperlink.ID, menu);
		}
		Setups(_hyperlink, menu, menuIsLeft: false);
    }

	private void FilesItem_OnItemDeleted(object sender, OzEventArgs<OzDesktopShortcut> e)
    {
        ChangeRecycleBinIcon();
    }

    /// <summary>
    /// Removes every shortcut flagged IsDeleted, updates the icon, then has the browser play the
    /// emptying sound in the same response.
    /// </summary>
    private void DeleteAllDeletedFile(object sender, OzAjaxUpdateArgs e)
	{
		_desktop.DesktopShortcutManager.Remove(x => x.IsDeleted);
		ChangeRecycleBinIcon();

		e.Response.ExecuteInCurrentResponse("new Audio('EmptyRecycleBinEffect.mp3').play();");
	}

	/// <summary>
	/// The sound plays on every call, whether or not the icon actually changed.
	/// </summary>
	public void SetRecycleBinIconAndPlayEffect(OzHttpRequestParams request)
	{
        ChangeRecycleBinIcon();
        request.Response.ExecuteInCurrentResponse("new Audio('TrashIntoRecycleBinEffect.mp3').play();");
	}

	public void ChangeRecycleBinIcon()
    {
        bool oldRecycleBinState = _isFilledRecycleBin;
		string recycleBin = GetRecycleBinIcon();
		// The icon is refreshed only when the filled state flips: with an empty bin, deleting a
		// shortcut turns the flag from false to true and the image becomes filled_trash.png.
		if (oldRecycleBinState != _isFilledRecycleBin && _hyperlink != null)
		{
			_hyperlink.RefreshIcon(recycleBin);
        }
    }

    /// <summary>
    /// Has a side effect: it updates _isFilledRecycleBin from a fresh copy of the desktop's
    /// shortcuts.
    /// </summary>
    private string GetRecycleBinIcon()
    {
        _isFilledRecycleBin = _desktop.FilesCopy.Exists((OzDesktopShortcut f) => f.IsDeleted);
        return _isFilledRecycleBin ? FILLED_TRASH : EMPTY_TRASH;
    }

	/// <summary>
	/// The menu items and the deletion subscription are released here, and the base Dispose then
	/// releases the hyperlink and _move.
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
			MenuItemDispose(_recycleBinOpenButton);
			if (_emptyRecycleBinButton != null)
			{
				if (_emptyRecycleBinButton.JS != null)
				{
					_emptyRecycleBinButton.JS.OnClick -= DeleteAllDeletedFile;
				}
				MenuItemDispose(_emptyRecycleBinButton);
			}
			if (_desktop != null)
			{
				_desktop.DesktopShortcutManager.OnItemDeleted -= FilesItem_OnItemDeleted;
			}
			base.Dispose();
		}
	}
}
