/*
 * Renders a menu entry as a list item holding one anchor with an href, an optional target, an
 * onclick fragment and a fixed inline-flex style, then the label markup as inner HTML.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_MenuItemResponsive_Model : OzGPC_Model
    {
        public string Href { get; set; }

        public string Label { get; set; }

        public string Target { get; set; }

        public string OnClickJS { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<li id=\"").Append(base.ID).Append("\"");

            Append(strB, Class);

            strB.Append("><a");

            appendHref(strB);
            appendTarget(strB);
            appendOnClick(strB);
            appendStyle(strB);
            
            strB.Append(">");

            strB.Append(Label);

            strB.Append("</a></li>");
            return strB.ToString();
        }

        private void appendHref(StringBuilder builder)
        {
            // The href attribute is always written, empty when Href is null.
            builder.Append(" href =\"");
            builder.Append(Href);
            builder.Append("\"");
        }

        private void appendTarget(StringBuilder builder)
        {
            if(string.IsNullOrEmpty(Target))
            {
                return;
            }

            // A page opened in a new tab with _blank gets rel=noopener, so it has no handle back
            // to this one.
            if(Target == "_blank")
            {
                builder.Append(" rel=\"noopener\"");
            }
            builder.Append(" target=\"");
            builder.Append(Target);
            builder.Append("\"");
        }

        private void appendOnClick(StringBuilder builder)
        {
            // OnClickJS is appended as written inside the tag, so it must be a whole attribute
            // such as onclick="...", not bare script.
            if (!string.IsNullOrEmpty(OnClickJS))
            {
                builder.Append(" " + OnClickJS);
            }
        }

        private void appendStyle(StringBuilder builder)
        {
            builder.Append(" style=\"");
            // Inline-flex with centred alignment lines up the icon and the text across the full
            // width.
            builder.Append("display: inline-flex; ");
            builder.Append("align-items: center; ");
            builder.Append("width: 100%;");
            builder.Append("\"");
        }
    }
}
