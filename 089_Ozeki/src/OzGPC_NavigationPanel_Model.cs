/*
 * Holds the state of a navigation panel and renders it as HTML: a menu column with the top panel,
 * the node list and the bottom panel, followed by the content container. The same children are
 * exposed to IndexChildren so a visitor can search them.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_NavigationPanel_Model :OzGPC_Model
    {
        public System.Collections.Generic.List<OzGPC_NavigationPanelNode> Nodes;

        public OzGPC_ContainerObject ContentContainer;

        public OzGPC BottomInfoPanel;

        public OzGPC TopInfoPanel;

        public string MenuWidth;

        public string BorderColor;

        /// <summary>
        /// Stops at the first child set whose visit returns true.
        /// </summary>
        public override bool IndexChildren(System.Func<OzGPC, bool> function)
        {
            // Visits the top panel, nodes, content container, then bottom panel, returning true as
            // soon as one visit reports true; this order differs from the HTML order, where the
            // content container comes last.
            if(base.IndexChildren(TopInfoPanel, function))
                return true;
            if(base.IndexChildren(Nodes,function))
                return true;
            if(base.IndexChildren(ContentContainer, function))
                return true;
            return base.IndexChildren(BottomInfoPanel, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var b = new StringBuilder();
            if (!string.IsNullOrEmpty(Prefix))
                b.Append(Prefix);
            b.Append("<div id=\"").Append(ID).Append("\"");
            Append(b, Class);
            Append(b, Enabled);
            Append(b, Visibility);
            Append(b, CSS);
            Append(b, JS);
            Append(b, ">");

            // MenuWidth and BorderColor go straight into the inline style, so they must be valid
            // CSS values such as "250px" or "#ccc".
            b.Append("<div class='PanelNodesContainer'><div class=\"NavigationPanelNodes\" style=\"width:").Append(MenuWidth).Append("; border-color:").Append(BorderColor).Append(";\">");
            Append(b, TopInfoPanel, req);
            Append(b, "<div>");
            // ToList copies the node list, so rendering works on a snapshot of it; the surrounding
            // plain div groups the nodes between the top and bottom panels.
            Append(b, Nodes.ToList(), req);
            Append(b, "</div>");
            Append(b, BottomInfoPanel, req);
            b.Append("</div>");
            b.Append("</div>");

            // Rendered outside PanelNodesContainer, so the content sits beside the menu column
            // rather than inside it.
            Append(b, ContentContainer, req);

            b.Append("</div>");
            if (!string.IsNullOrEmpty(Postfix))
                b.Append(Postfix);
            return b.ToString();
        }
    }
}
