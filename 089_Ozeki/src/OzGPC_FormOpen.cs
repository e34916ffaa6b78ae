/*
 * Writes the opening form tag from the component's ID, method, action and target, followed by the
 * model's class and style, so the fields rendered after it submit through this form.
 */
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Begins a form; the fields after it in the same list, up to an OzGPC_FormClose, belong to
    /// it.
    /// </summary>
    public class OzGPC_FormOpen : OzGPC
    {
        public string Action { get; set; }
        public MethodType Method { get; set; } = MethodType.Post;
        public string Target { get; set; }

        public override string GetHTML(OzHttpRequestParams r = null)
        {
            var sb = new StringBuilder();
            // Any method other than Get, including the default Post, is written as "post".
            sb.Append("<form id=\"").Append(ID).Append("\" method=\"").Append(Method == MethodType.Get ? "get" : "post").Append("\"");
            // Action and Target are HTML-encoded, and each is left out entirely when null or empty
            // so that the browser's defaults apply.
            if (!string.IsNullOrEmpty(Action))
                sb.Append(" action=\"").Append(WebUtility.HtmlEncode(Action)).Append("\"");
            if (!string.IsNullOrEmpty(Target))
                sb.Append(" target=\"").Append(WebUtility.HtmlEncode(Target)).Append("\"");
            // Model is null-checked here, so the tag is still produced when the component has no
            // model.
            OzGPC_Model.Append(sb, Model?.Class);
            OzGPC_Model.Append(sb, Model?.CSS);
            sb.Append('>');
            return sb.ToString();
        }
    }
}
