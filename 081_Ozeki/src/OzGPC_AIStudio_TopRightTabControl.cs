/*
 * Builds the top-right header of the AI studio pages: a title image row above a horizontal pair of
 * tab-styled links, one to the Home page and one to the AIGateway page. Each tab is a styled list
 * holding a label. It sits inside a buttonWrapper list that becomes the hyperlink's content.
 * HideIfScreenSmall is set, and HeadElements adds the tab control stylesheet and script. Dispose
 * releases the two tab lists before the base.
 */
using System.Collections.Generic;


namespace Ozeki
{
   #region Menu
   public class OzGPC_AIStudio_TopRightTabControl : OzGPC_List
    {
		/// <summary>
		/// Kept as fields so that Dispose can release them and clear the references.
		/// </summary>
		private OzGPC_List _chatButton;
		private OzGPC_List _gatewayButton;

		protected override List<OzHtmlHead> HeadElements () {
			List<OzHtmlHead> ret = base.HeadElements ();
			ret.Add (new OzHtmlHead_CSS ("NGTabControl.css"));
			ret.Add (new OzHtmlHead_Script ("NGTabControl.js"));
			return ret;
		}

		public OzGPC_AIStudio_TopRightTabControl ()
		{
			AddClass ("ngTabRightContainer");
			this.HideIfScreenSmall = true;

			var titlePanal = new OzGPC_List ();
			titlePanal.Orientation = OzListItemType.Horizontal;
			titlePanal.CSS.Box.PaddingBottom = "6px";
			titlePanal.CSSUpdate();

			OzGPC_Image titleImage = new OzGPC_Image ("OZEKI_App_image.svg");
			titleImage.CSS.Box.MaxHeight = "50px";
			titleImage.CSS.Box.MarginLeft = "50px";
			titleImage.CSSUpdate ();

			var buttonPanal = new OzGPC_List ();
			buttonPanal.Orientation = OzListItemType.Horizontal;
			buttonPanal.AddClass ("tabMenuContainer");

			// The chat tab is 33px high and 90px wide, with a 3px label padding; the gateway tab
			// is 29px high and 100px wide. The two get different gradients, so they render
			// differently.
			_chatButton = new OzGPC_List ();
			_chatButton.AddClass ("tabControlDesign");
			_chatButton.CSS.Box.Height = "33px";
			_chatButton.CSS.Box.Width = "90px";
			_chatButton.CSS.Background.Background = "linear-gradient(to bottom, #727AC7 0%,#c9d5ed 11%,#ededed 14%,#ccd5ea 62%,#dddcf4 65%,#dddcf4 65%,#ffffff 90%)";
			_chatButton.CSSUpdate();
			OzGPC_Label chatLabel = new OzGPC_Label ("AI Chat");
			chatLabel.CSS.Box.Margin = "auto";
			chatLabel.CSS.Box.PaddingTop = "3px";
			chatLabel.CSSUpdate ();
			_chatButton.Add (chatLabel);

			_gatewayButton = new OzGPC_List ();
			_gatewayButton.AddClass ("tabControlDesign");
			_gatewayButton.CSS.Box.MarginLeft = "0";
			_gatewayButton.CSS.Box.Height = "29px";
			_gatewayButton.CSS.Box.Width = "100px";
			_gatewayButton.CSS.Background.Background = "linear-gradient(to bottom, #69696B 0%,#D5D9E2 11%,#EDEDED 14%,#D2D5DC 62%,#D5D5E0 65%,#D6D5D5 66%,#FFFFFF 90%)";
			_gatewayButton.CSSUpdate ();
			OzGPC_Label gatewayLabel = new OzGPC_Label ("AI Gateway");
			gatewayLabel.CSS.Box.Margin = "auto";
			gatewayLabel.CSSUpdate ();
			_gatewayButton.Add (gatewayLabel);


			OzGPC_List chatButtonWrapper = new OzGPC_List ();
			chatButtonWrapper.AddClass ("buttonWrapper");
			chatButtonWrapper.Add (_chatButton);

			OzGPC_List gatewayButtonWrapper = new OzGPC_List ();
			gatewayButtonWrapper.Class = "buttonWrapper";
			gatewayButtonWrapper.Add (_gatewayButton);


			titlePanal.Add (titleImage);


			var chatTabControl = new OzGPC_Hyperlink ("?a=Home", chatButtonWrapper, OzTargetPage._self);
			chatTabControl.CSS.Color.Color = OzColor.Black;
			chatTabControl.CSS.Box.MarginLeft = "0";
			chatTabControl.CSSUpdate ();
			// Besides following its link in the same page, a click on the chat tab runs the page
			// script function ifIsNotRedirect with the event and this link's Href. The gateway tab
			// has no such handler.
			chatTabControl.JS.Script.OnClick.Function.Custom = "ifIsNotRedirect(event, '" + chatTabControl.Href + "');";


			// Built from the URL alone. The wrapper is set as Content afterwards, and no target
			// page is passed, unlike the chat link.
			var gatewayTabControl = new OzGPC_Hyperlink ("?a=AIGateway");
			gatewayTabControl.Content = gatewayButtonWrapper;
			gatewayTabControl.CSS.Color.Color = OzColor.Black;
			gatewayTabControl.CSS.Box.MarginLeft = "0";
			gatewayTabControl.CSSUpdate ();

			buttonPanal.Add (chatTabControl);
			buttonPanal.Add (gatewayTabControl);


			this.Add (titlePanal);
			this.Add (buttonPanal);
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			base.IndexB(r);
		}



		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC)
			{
				if (IsDisposed) return;

				// Each field is disposed once and then nulled, so a later pass through this block
				// skips it.
				if (_chatButton != null) {
					_chatButton.Dispose ();
					_chatButton = null;
				}
				if (_gatewayButton != null) {
					_gatewayButton.Dispose ();
					_gatewayButton = null;
				}

				base.Dispose();
			}
		}
	}
   #endregion Menu
}
