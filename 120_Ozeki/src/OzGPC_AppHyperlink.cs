/*
 * Turns a desktop shortcut into a clickable icon: an image plus a name label inside a draggable
 * list. The link target is the shortcut's URL, except when an installed app matches it, in which
 * case the app's home URL is used.
 */
namespace Ozeki;

public class OzGPC_AppHyperlink : OzGPC_Hyperlink
{
	private OzDesktopShortcut _shortCut;

	public OzGPC_Image IconImage;

	public OzGPC_Label IconLabel;

	public OzGPC_AppHyperlink(OzDesktopShortcut shortCut) : base("")
	{
		_shortCut = shortCut;
		findAppFromShortcutURL();
		OzGPC_List oz_GPC_List = new OzGPC_List();
		oz_GPC_List.ItemDistance = "0";

        // The image and label are kept in fields so RefreshIcon and the desktop icon's FileName
        // can reach them later.
        IconImage = shortCut.Icon;
		IconLabel = new OzGPC_Label(shortCut.Name);
		oz_GPC_List = new OzGPC_List();
		oz_GPC_List.ItemDistance = "0";
		oz_GPC_List.AddClass("IconFileName");
		oz_GPC_List.CustomData = "draggable='true'";
		oz_GPC_List.AddItems([IconImage, IconLabel]);
		// Any content the base hyperlink created is disposed before being replaced by the icon
		// list.
		if (Content != null)
		{
			Content.Dispose();
			Content = null;
		}
		Content = oz_GPC_List;
		base.JS.Script.OnClick.Function.SendDefault = true;
	}

	/// <summary>
	/// An app matches when the link equals either the URL the app reports or the URL of the app's
	/// own shortcut; non-app items and an empty link never match.
	/// </summary>
	private bool CheckApp(OzC c, string href)
	{
		if (string.IsNullOrEmpty(href))
		{
			return false;
		}
		if (c is not OzApp ozApp)
		{
			return false;
		}
		if (ozApp.GetAppReferredURL() == href)
		{
			return true;
		}
		if (ozApp.ShortCut == null)
		{
			return false;
		}
		return ozApp.ShortCut.ReferredURL == href;
    }

	private void findAppFromShortcutURL()
	{
        base.Href = _shortCut.ReferredURL;
        if (string.IsNullOrEmpty(base.Href))
		{
			return;
		}
		string myLink = base.Href;
        // Only the first matching installed app is used; without a match the shortcut's URL stays
        // as the link.
        if (OzAppMan_Installed.Instance.FirstOrDefault(x => CheckApp(x, myLink)) is OzApp ozApp)
		{
			base.Href = ozApp.HomeURL;
		}
    }

	/// <summary>
	/// Updates both the stored shortcut and the rendered image, then refreshes the image so the new
	/// source is shown.
	/// </summary>
	public void RefreshIcon(string src)
	{
		_shortCut.SRC = src;
		IconImage.Src = src;
		IconImage.Refresh();
	}
}
