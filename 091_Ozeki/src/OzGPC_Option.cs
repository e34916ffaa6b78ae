using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// One choice of a combo box: the text shown, the value sent back and the object it stands
    /// for.
    /// </summary>
    public class OzGPC_Option : OzGPC
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public object Object { get; set; }
        public bool IsSelected { get; set; }

        public string Label
        {
            get { return Text; }
            set { Text = value; }
        }

        public OzGPC_Option() : this("", "")
        {
        }

        public OzGPC_Option(string text, string value, bool isSelected = false)
        {
            Text = text;
            Value = value;
            IsSelected = isSelected;
        }

        public OzGPC_Option(string text, string value, object item, bool isSelected = false) : this(text, value, isSelected)
        {
            Object = item;
        }

        public override string GetHTML(OzHttpRequestParams r = null)
        {
            var sb = new StringBuilder();
            sb.Append("<option id=\"").Append(ID).Append("\" value=\"").Append(WebUtility.HtmlEncode(Value ?? "")).Append("\"");
            if (IsSelected)
                sb.Append(" selected");
            OzGPC_Model.Append(sb, Model?.Class);
            // Its custom attributes: the item manager combo's data-itemtype, by which a connection
            // group's type filter shows or hides it.
            OzGPC_Model.Append(sb, Model?.CustomData);
            // The option's event scripts (an editable combo's click and hover) are written as
            // OzGPC.GetHTML writes them for other components.
            if (Model != null && JS != null)
                Model.JS = JS.Script.ToString();
            OzGPC_Model.Append(sb, Model?.JS);
            sb.Append('>');
            OzGPC_Model.AppendEncoded(sb, Text);
            sb.Append("</option>");
            return sb.ToString();
        }

        public override string ToString()
        {
            return Text ?? "";
        }
    }
}
