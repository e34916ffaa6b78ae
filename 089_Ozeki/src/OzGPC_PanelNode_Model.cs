/*
 * Renders one navigation panel node: its title content inside a clickable item that calls
 * ShowMainContent with the node's Link and NavPanelId, followed by an arrow element that calls
 * PanelNodeArrowClick with the same panel id.
 */
using System.Text;

namespace Ozeki
{
    public class OzGPC_PanelNode_Model :OzGPC_Container_Model
    {
        public string Link  {get; set;}
  
        public string NavPanelId {get; set;}

        public override string GetHTML(OzHttpRequestParams req = null)
		{
			var b = new StringBuilder();
			b.Append("<div id=\"").Append(ID).Append("\"");
            Append(b, Class);
            Append(b, CSS);
            Append(b, JS);
            b.Append("><div class=\"PanelNodeItem\" onclick=\"ShowMainContent(this, '").Append(Link).Append("', '").Append(NavPanelId).Append("')\">");
            Append(b, Content, req);
            b.Append("</div><div class=\"PanelNodeArrow\" onclick=\"PanelNodeArrowClick('").Append(NavPanelId).Append("');\"></div></div>");

            return b.ToString();
        }
    }
}
