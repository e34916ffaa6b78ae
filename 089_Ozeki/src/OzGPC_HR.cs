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

        private HRStyle _style;

        /// <summary>
        /// The look of the line, given by the class of the style.
        /// </summary>
        public HRStyle Style
        {
            get { return _style; }
            set
            {
                RemoveClass("HR" + _style);
                _style = value;
                AddClass("HR" + value);
            }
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
