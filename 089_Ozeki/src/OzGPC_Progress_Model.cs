/*
 * Renders the progress element with value and max attributes, plus an inline style block keyed by
 * the element's id.
 */
using System.Text;

namespace Ozeki
{

    public class OzGPC_Progress_Model : OzGPC_Model
    {
        public int Max { get; set; }

        public int Progress { get; set; }

        public string ProgressColor {get;set;}

        public string ProgressBackgroundColor { get; set; }


        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<progress id=\"").Append(ID).Append("\"");
            Append(builder, Class);
            Append(builder, Enabled);
            Append(builder, Visibility);
            Append(builder, CSS);
            Append(builder, JS);
            Append(builder, CustomData);

            // Progress and Max are written as plain integers, e.g. value="30" max="100".
            builder.Append(" value=\"").Append(Progress).Append("\"");
            builder.Append(" max=\"").Append(Max).Append("\">");


            // Every rule is scoped to this element's id, so several bars on one page keep their
            // own colors. The element and the progress-bar pseudo-elements get
            // ProgressBackgroundColor, and the progress-value pseudo-elements get ProgressColor.
            // The moz and webkit prefixes target Firefox and WebKit-based browsers.
            builder.Append("<style> #").Append(ID).Append("{ background-color: ");
            builder.Append(ProgressBackgroundColor).Append("; }");

            builder.Append("#").Append(ID).Append("::-moz-progress-bar { background-color: ");
            builder.Append(ProgressBackgroundColor).Append("; }");

            builder.Append("#").Append(ID).Append("::-webkit-progress-bar { background-color: ");
            builder.Append(ProgressBackgroundColor).Append("; }");

            builder.Append("#").Append(ID).Append("::-moz-progress-value { background-color: ");
            builder.Append(ProgressColor).Append("; }");

            builder.Append("#").Append(ID).Append("::-webkit-progress-value { background-color: ");
            builder.Append(ProgressColor).Append("; }");

            builder.Append("</style></progress>");

            return builder.ToString();
        }
    }
}
