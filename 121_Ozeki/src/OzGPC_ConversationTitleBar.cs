/*
 * Builds a horizontal title bar with a fixed background color. The logo comes first, followed by
 * the conversation label in white with an auto right margin. The share handlers fill a dialog with
 * the icon's content or hide it, and disposeShareIcon detaches them again.
 */
using System;
using Ozeki.Common;
using Ozeki.Base;

namespace Ozeki {
	public class OzGPC_ConversationTitleBar : OzGPC_List {

		public OzGPC_Image Logo;
		OzGPC_ConversationShare _shareIc;
		OzGPC_Dialog _shareDialog;
		/// <summary>
		/// Styles the bar before adding the children, so the logo is the leftmost item and the
		/// label follows it.
		/// </summary>
		public OzGPC_ConversationTitleBar(OzFriend myself, OzConversation conv) {
			createHorizontalTitleList();
			Add(CreateLogo());

			OzGPC_ConversationLabel c = createConversation(myself, conv);
			Add(c);

		}

		void createHorizontalTitleList() {
			Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
			CSS.Background.Color = OzColor.FromArgbHexa("#185E8F");
			CSS.Box.AlignItems = BoxAlignItems.Center;
			CSS.Box.Padding = "2px 10px 1px 4px";
			CSSUpdate();
		}

		OzGPC CreateLogo() {
			Logo = new OzGPC_Image(Labeling.CubeLogo2D, "OZEKI");
			Logo.Class += " cclogo";
			// The logo is fixed at 20px square, with small vertical margins to sit inside the
			// bar's padding.
			Logo.CSS.Box.Width = Logo.CSS.Box.Height = "20px";
			Logo.CSS.Box.MarginTop = "2px";
			Logo.CSS.Box.MarginBottom = "1px";
			Logo.CSSUpdate();
			return Logo;
		}

		OzGPC_ConversationLabel createConversation(OzFriend myself, OzConversation conv) {
			OzGPC_ConversationLabel c = new OzGPC_ConversationLabel(myself, conv) {
				CSS = {
					Color = { Color = OzColor.White },
					Box = { MarginRight = "auto" }
				}
			};
			c.CSSUpdate();
			return c;
		}
		public bool CanShare(OzFriend friend) {
			return false;
		}
		public OzGPC CreateShareIcon(OzFriend Friend, string iconPath = "Share_grey.svg") {
			return _shareIc;
		}

		/// <summary>
		/// Detaches both handlers before disposing so the icon stops calling into this bar. The
		/// field is cleared so a second call returns at once.
		/// </summary>
		void disposeShareIcon() {
			if (_shareIc == null) return;
			_shareIc.OnShowContent -= ShareIcon_OnShowContent;
			_shareIc.OnHideContent -= ShareIcon_OnHideContent;
			_shareIc.Dispose();
			_shareIc = null;
		}

		void ShareIcon_OnHideContent(object sender, EventArgs e) {
			_shareDialog.Hide();
		}

		/// <summary>
		/// Sizes the supplied content to 300px wide with a 10px margin. It then shows it in the
		/// dialog titled Share, with no exit prompt.
		/// </summary>
		void ShareIcon_OnShowContent(object sender, OzEventArgs<OzGPC> e) {
			OzGPC c = e.Item;
			c.CSS.Box.Margin = "10px";
			c.CSS.Box.Width = "300px";
			c.CSSUpdate();
			_shareDialog.Content = c;
			_shareDialog.ExitPrompt = false;
			_shareDialog.Title = new OzGPC_Label("Share");
			_shareDialog.Refresh();
			_shareDialog.Show(null);
		}

	}
}
