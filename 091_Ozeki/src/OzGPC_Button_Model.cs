/*
 * Renders a button as one HTML string: the prefix, the opening tag with its id and the fixed type
 * "button", the shared attribute groups through the base Append, an encoded title when one is set,
 * the caption, the closing tag and the postfix.
 */
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A button element; its caption is HTML (OzGPC_ButtonWithImage gives an image and a label).
    /// </summary>
    public class OzGPC_Button_Model : OzGPC_Model
    {
        public string Label { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append("<button id=\"").Append(ID).Append("\" type=\"button\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + WebUtility.HtmlEncode(TitleAttribute) + "'");
            sb.Append('>');
            // Label goes in as is, so any markup in it is rendered.
            sb.Append(Label);
            sb.Append("</button>");
            sb.Append(Postfix);
            return sb.ToString();
        }
    }
}
