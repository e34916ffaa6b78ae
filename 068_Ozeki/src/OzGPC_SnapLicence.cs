/*
 * Builds a trial-licence dialog. The constructor replaces the content with a trial notice,
 * restyles the inherited OK button into a faded "Later" option, adds a "Buy now" button that opens
 * a page in a new browser tab, and puts an underlined hyperlink to the product-activation page in
 * a horizontal content list. HeadElements adds the dialog's own stylesheet on top of the base
 * list.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_SnapLicence : OzGPC_DialogWindow
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> MyList = base.HeadElements();
            MyList.Add(new OzHtmlHead_CSS("SnapLicence.css"));

            return MyList;
        }
        public OzGPC_SnapLicence() : base()
        {
            AddClass("SnapLicenceDialog");

            Content = new OzGPC_Label("This is a trial version, please purchase a license.", "25px", true);
            OkBtn.Label = "Later";
            OkBtn.Class = "OzGrayControlButton OzControlButton";
            // The opacity change, like the class change above it, reaches the button's style only
            // through the CSSUpdate call that follows.
            OkBtn.CSS.Color.Opacity = 0.4;
            OkBtn.CSSUpdate();

            var btnBuy = AddButton(new OzGPC_Button("Buy now"));
            btnBuy.JS.Script.OnClick.Function.Custom = "window.open('https://shop.example/index.php?owpn=5835','_blank');";
            btnBuy.JS.Script.OnClick.Function.SendDefault = false;

            ContentList = new OzGPC_List() { Orientation = OzListItemType.Horizontal };

            var pageURL = OzFeatureApps.Instance.PageName_ProductActivation;
            var serialLabel = new OzGPC_Label("Enter serial number", "14px", OzColor.FromName("#185e8f"));
            serialLabel.CSS.Text.TextDecoration = TextDecoration.Underline;
            serialLabel.CSSUpdate();
            var serialLink = new OzGPC_Hyperlink(pageURL, serialLabel, OzTargetPage._self);
            serialLink.CSS.Box.Margin = "20px auto 0px auto";
            serialLink.CSSUpdate();
            ContentList.Add(serialLink);
        }
    }
}
