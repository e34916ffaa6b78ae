/*
 * Renders a 29px Snap tray icon that toggles the page split view in the browser on each click,
 * shows itself only when the decoded request URL starts with /Snap/, and on such page loads
 * replays the last split-view state.
 */
namespace Ozeki
{
	using System;

	//	Tray Icon

	public class OzGPC_SnapTrayIcon : OzGPC_ConnectionTrayIcon
	{
		private bool _isVisible;
		private string _splitView;

		public OzGPC_SnapTrayIcon(FenreRaSnap snap)
				: base(snap)
		{
		}

		protected override OzGPC CreateIcon()
		{
			OzGPC image = new OzGPC_Image("FenreRaSnap_desktop.svg");
			image.CSS.Box.Width = "29px";
			image.CSS.Box.Height = "29px";
			image.CSSUpdate();
			return image;
		}

		public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
		{
			// Builds the script argument from the old state: the first click, with _isVisible
			// false, runs ozSnapPageSplitView(true).
			_splitView = "(" + (_isVisible ? "false" : "true") + ")";
			e.Session.Execute("ozSnapPageSplitView" + _splitView);
			_isVisible = !_isVisible;

			return OzEventPropagation.Kill;
		}

		private bool IsAppOpen(OzHttpRequestParams r)
		{
			string url;
			if (r.RequestParamList.TryGetValue("HTTP URL", out url))
			{
				url = OzHttpUtility.UrlDecode(url);
				if (url.StartsWith("/Snap/"))
				{
					return true;
				}
			}
			return false;
		}

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			bool isOpen = IsAppOpen(requestParams);
			if (isOpen)
			{
				CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
			}
			else
			{
				CSS.Box.Display = BoxDisplay.Inline_Block;
			}
			CSSUpdate();
			base.IndexB(requestParams);

			// _splitView stays null until the first click, so nothing is replayed before that.
			if (isOpen && !string.IsNullOrEmpty(_splitView))
			{
				requestParams.OnLoads.Add("ozOnloadSnapPageSplitView" + _splitView);
			}
		}
	}
}
