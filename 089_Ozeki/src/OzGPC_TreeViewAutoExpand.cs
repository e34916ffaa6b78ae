/*
 * Tree viewer that loads its own stylesheet, the base tree script and an auto-expand script,
 * instead of adding to the base head elements.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_TreeViewAutoExpand : OzGPC_Treeviewer
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead> { 
                new OzHtmlHead_CSS("Treeviewer/Treeviewer.css"),
                new OzHtmlHead_Script("Treeviewer/TreeviewerBase.js"),
                new OzHtmlHead_Script("Treeviewer/TreeViewAutoExpand.js")
            };
        }

        public OzGPC_TreeViewAutoExpand(string id, OzContentStoreMode mode = OzContentStoreMode.ClientSide)
            : base(id, mode)
        {
            // ID is assigned again after the base constructor has already received it.
            this.ID = id;
        }

        public OzGPC_TreeViewAutoExpand(OzContentStoreMode mode = OzContentStoreMode.ClientSide)
            : base(mode)
        {
        }
    }
}
