/*
 * Restore button shown for each deleted shortcut in the recycle bin list; a click brings its
 * shortcut back onto the desktop.
 */
namespace Ozeki;

public class OzGPC_RecycledItemRestoreButton : OzGPC_Button
{
    private OzDesktopShortcut _item;

    public OzGPC_RecycledItemRestoreButton(OzDesktopShortcut item)
        : base("Restore")
    {
        _item = item;
        // Stops the click from reaching surrounding elements on the client.
        base.JS.Script.OnClick.Function.IsStopPropagation = true;
    }

	/// <summary>
	/// A null item does nothing; propagation continues in both cases.
	/// </summary>
	public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
	{
		if (_item != null)
		{
			_item.Restore();
		}
		return OzEventPropagation.Continue;
	}
}
