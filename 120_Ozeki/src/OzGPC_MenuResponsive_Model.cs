/*
 * Renders the top-level menu as a div with its class and zero left padding, wrapping a navigation
 * list built from a snapshot of the items, each of which renders its own list item.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_MenuResponsive_Model : OzGPC_SubMenuItem_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<div id=\"").Append(base.ID).Append("\"");

            Append(strB, Class);

            strB.Append("style=\"padding-left:0;\">" +
              "<ul class=\"oznav oznavbar-nav navbar-nav-custom\">");

            Append(strB, ItemsCopy, req);

            strB.Append("</ul></div>");
            return strB.ToString();
        }

    }
}
