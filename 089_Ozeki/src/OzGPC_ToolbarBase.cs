/*
 * Horizontal list tagged with the Toolbar class, adding the toolbar icon stylesheet to the head
 * elements the base list already supplies.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ToolbarBase : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            list.Add(new OzHtmlHead_CSS("ToolbarIcon.css"));

            return list;
        }
        public OzGPC_ToolbarBase()
            : base()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.AddClass("Toolbar");
        }
    }
}
