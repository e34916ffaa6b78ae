using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// An input element. Required, IsReadOnly and AutoFocus hold their attribute texts (for
    /// example "required") or null; subclasses add their own attributes in GetInherit.
    /// </summary>
    public class OzGPC_Input_Model : OzGPC_Model
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Required { get; set; }
        public string IsReadOnly { get; set; }
        public string AutoFocus { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            return GetHTML("text", req);
        }

        /// <summary>
        /// Builds an input element of the given type.
        /// </summary>
        protected virtual string GetHTML(string type, OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append("<input id=\"").Append(ID).Append("\" type=\"").Append(type).Append("\"");
            sb.Append(" name=\"").Append(WebUtility.HtmlEncode(Name ?? "")).Append("\"");
            sb.Append(" value=\"").Append(WebUtility.HtmlEncode(Value ?? "")).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, CustomData);
            Append(sb, Required);
            Append(sb, IsReadOnly);
            Append(sb, AutoFocus);
            Append(sb, Visibility);
            Append(sb, Enabled);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + WebUtility.HtmlEncode(TitleAttribute) + "'");
            GetInherit(sb);
            sb.Append("/>");
            sb.Append(Postfix);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the attribute texts of the subclass.
        /// </summary>
        protected virtual void GetInherit(StringBuilder builder, params string[] properties)
        {
            if (properties == null)
                return;
            foreach (string property in properties)
                Append(builder, property);
        }
    }
}
