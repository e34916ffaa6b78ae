/*
 * Renders a context menu as an unordered list with dropdown and context-menu classes, its id and
 * style, wrapping a snapshot of its items.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_ContextMenu_Model : OzGPC_List_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<ul class='dropdown-menu context-menu' id='" + base.ID + "'");
            Append(strB, CSS);
            strB.Append(">");
            Append(strB, GetItemsCopy(), req);
            strB.Append("</ul>");
            return strB.ToString();
        }
    }
}
