/*
 * Two toolbar types. The first is a horizontal list with no gap between items, the element ID
 * "Toolbar" and the BlueToolbar class, and it adds BlueToolbar.css to its base head elements. The
 * second adds a Home button that opens the app's root path in the same page.
 */
#nullable disable
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BlueToolbar : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> els = base.HeadElements();
            els.Add(new OzHtmlHead_CSS("BlueToolbar.css"));
            return els;
        }

        public OzGPC_BlueToolbar()
            : base()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";
            ID = "Toolbar";
            AddClass("BlueToolbar");
        }
    }

    public class OzGPC_Toolbar_Home : OzGPC_Toolbar
    {
        public OzGPC_Toolbar_Home(OzApp app, OzGPC rightContent = null)
            : base(rightContent, "OzAppDialer_image.svg", true)
        {
            // For an app whose AppName is "Dialer", the link is "/Dialer".
            string link = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, link, OzTargetPage._self);
        }
    }

}
