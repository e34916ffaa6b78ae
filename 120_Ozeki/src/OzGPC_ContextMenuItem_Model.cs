/*
 * Renders a context-menu entry as a list item carrying its id, class, style, enabled state,
 * visibility, scripts and custom data, with the content followed by the nested submenu inside it.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_ContextMenuItem_Model : OzGPC_Container_Model
    {
        public OzGPC_ContextMenu Children { get; set; }

        /// <summary>
        /// The submenu is searched only when the base search returns false, so the first match
        /// wins.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(function))
            {
                return true;
            }
            return base.IndexChildren(Children, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<li id='" + base.ID + "'");

            Append(strB, Class);
            Append(strB, CSS);
            Append(strB, Enabled);
            Append(strB, Visibility);
            Append(strB, JS);
            Append(strB, CustomData);

            strB.Append(">");

            Append(strB, Content, req);

            Append(strB, Children, req);

            strB.Append("</li>");
            return strB.ToString();
        }
    }
}
