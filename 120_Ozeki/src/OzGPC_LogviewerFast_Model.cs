/*
 * Renders the log viewer as one outer div that carries the component's ID, class, enabled state,
 * visibility, CSS and script attributes. Inside it are the section subtitle header, then a
 * clusterize scroll div and an empty content div, whose IDs are the component ID plus
 * _LogPanelScroll and _LogPanelContent. IndexChildren exposes only SectionSubTitle as a child.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_LogviewerFast_Model : OzGPC_Model
    {
        public OzGPC_SectionSubTitle SectionSubTitle { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(SectionSubTitle, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append("<div id='").Append(ID).Append("'");
            Append(sb, Class);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CSS);
            Append(sb, JS);
            sb.Append(">");
            Append(sb, SectionSubTitle, req);
            sb.Append("<div id='").Append(ID).Append("_LogPanelScroll' class='clusterize-scroll'>");
            sb.Append("<div id='").Append(ID).Append("_LogPanelContent' class='clusterize-content'></div></div>");
            sb.Append("</div>");
            return sb.ToString();
        }
    }
}
