/*
 * Page listing the current user's deleted desktop shortcuts in a grid titled Recycle Bin, with a
 * button that links back to the desktop. The grid is rebuilt only when the manager's desktop
 * differs from the cached one. Otherwise the existing content is rendered again.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
	public class Page_RecycleBin : OzGPC_Container
	{
		public const string Page_RecBin = "RecycleBin";

		private OzDesktop _desktop;

		public Page_RecycleBin()
		{
			base.CSS.Box.Display = BoxDisplay.Block;
			base.CSS.Box.Flex = "1 1 auto";
			base.CSSUpdate();
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			string userID = r.Session.UserID;
			OzDesktop desktop = OzDesktopManager.Instance[userID];
			if (_desktop != desktop && desktop != null)
			{
				if (base.Content != null)
				{
					base.Content.Dispose();
					base.Content = null;
				}
				_desktop = desktop;
				if (_desktop == null)
				{
					base.IndexB(r);
					return;
				}
				// Asks the shortcut manager for a grid filtered to items marked deleted.
				OzGPC_Grid<OzDesktopShortcut> recycleGrid = _desktop.DesktopShortcutManager.Admin(OzAdminType.Grid, (OzDesktopShortcut x) => x.IsDeleted) as OzGPC_Grid<OzDesktopShortcut>;
				(recycleGrid.Display.Title as OzGPC_Label).Text = "Recycle Bin";
				OzGPC_Label actButton = new OzGPC_Label("Back to Desktop")
				{
					Class = "OzBlueControlButton OzControlButton"
				};
				actButton.CSS.Box.Height = "auto";
				actButton.CSSUpdate();
				// Removes the label's own click script so that the wrapping hyperlink handles
				// navigation.
				actButton.JS.Script.RemoveScript(OzScriptType.OnClick);
				// The random suffix keeps the desktop URL from being served from cache.
				OzGPC_Hyperlink backLink = new OzGPC_Hyperlink("/?a=Desktop" + CyneTraStrings.NoCacheRandomString(), actButton);
				recycleGrid.ActionsButtons.Add(backLink);
				base.Content = recycleGrid;
			}
			base.IndexB(r);
		}
	}
}
