namespace Ozeki
{
    /// <summary>
    /// A horizontal line of the given width and thickness.
    /// </summary>
    public class OzGPC_HR : OzGPC
    {
        public OzGPC_HR() : this("100%", "1px")
        {
        }

        public OzGPC_HR(string width, string height)
        {
            Class = "HR";
            CSS.Box.Width = width;
            CSS.Box.Height = height;
            CSSUpdate();
        }

        public override string GetHTML(OzHttpRequestParams r = null)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<hr id=\"").Append(ID).Append("\"");
            OzGPC_Model.Append(sb, Model?.Class);
            OzGPC_Model.Append(sb, Model?.CSS);
            OzGPC_Model.Append(sb, Model?.Visibility);
            sb.Append("/>");
            return sb.ToString();
        }
    }
}
