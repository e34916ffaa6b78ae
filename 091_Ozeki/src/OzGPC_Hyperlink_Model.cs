/*
 * Anchor model built on the container: the tag defaults to a, and GetHTML adds href, target and
 * download before the shared attributes, then writes the content inside.
 */
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// An a element around its content.
    /// </summary>
    public class OzGPC_Hyperlink_Model : OzGPC_Container_Model
    {
        public string Href { get; set; }
        public string Target { get; set; }
        public bool Download { get; set; }

        public OzGPC_Hyperlink_Model()
        {
            Tag = "a";
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            string tag = string.IsNullOrEmpty(Tag) ? "a" : Tag;
            sb.Append('<').Append(tag).Append(" id=\"").Append(ID).Append("\"");
            // A null Href leaves the attribute out, while an empty Href is still written as
            // href="". The value is HTML-encoded.
            if (Href != null)
                sb.Append(" href=\"").Append(WebUtility.HtmlEncode(Href)).Append("\"");
            if (!string.IsNullOrEmpty(Target))
                sb.Append(" target=\"").Append(Target).Append("\"");
            // Written as a bare attribute with no file name.
            if (Download)
                sb.Append(" download");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + WebUtility.HtmlEncode(TitleAttribute) + "'");
            sb.Append('>');
            Append(sb, Content, req);
            sb.Append("</").Append(tag).Append('>');
            sb.Append(Postfix);
            return sb.ToString();
        }
    }
}
