/*
 * A show-hide toolbar button that toggles the elements with the bluemainmenu class and adds its
 * own stylesheet. On load it hides itself when that menu has no list items, so an empty menu
 * leaves no button.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_MenuToggleButton : OzGPC_ToolbarShowHide
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("MenuToggleButton.css"));
            return headElements;
        }

        public OzGPC_MenuToggleButton() : base()
        {
            base.CSS.Box.Margin = "auto 3px";
            base.CSSUpdate();
            ToggleButton.JS.Script.OnClick.Function.Custom = "$('.bluemainmenu').toggle();";

            ToggleButton.AddClass("MenuToggleButton");
            OnLoad = "if($('.bluemainmenu li').length == 0) $('#" + this.ID + "').hide();";
        }
    }
}
