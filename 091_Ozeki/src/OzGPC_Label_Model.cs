/*
 * Builds a label element from the model's texts: prefix, attribute texts, a single-quoted
 * HTML-encoded title when one is set, then the text, raw or encoded depending on IsHtml, and the
 * postfix.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A label element with HTML-encoded text.
    /// </summary>
    public class OzGPC_Label_Model : OzGPC_Model
    {
        /// <summary>
        /// A null or empty Text leaves the label body empty, since neither append path writes
        /// anything for it.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The text is HTML written as it is rather than encoded.
        /// </summary>
        public bool IsHtml { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append("<label id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + System.Net.WebUtility.HtmlEncode(TitleAttribute) + "'");
            sb.Append('>');
            // With IsHtml set, markup in Text reaches the page unescaped.
            if (IsHtml)
                sb.Append(Text);
            else
                AppendEncoded(sb, Text);
            sb.Append("</label>");
            sb.Append(Postfix);
            return sb.ToString();
        }
    }
}
