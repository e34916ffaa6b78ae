using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Shows another page inside this one.
    /// </summary>
    public class OzGPC_IFrame : OzGPC
    {
        public string Src { get; set; }

        /// <summary>
        /// The frame's name, which links and forms can target.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The page in the frame may go full screen.
        /// </summary>
        public bool AllowFullscreen { get; set; }

        public OzGPC_IFrame(string src)
        {
            Src = src;
            Name = ID;
            Class = "IFrame";
        }

        public OzGPC_IFrame(string name, string src) : this(src)
        {
            Name = name;
        }

        public override string GetHTML(OzHttpRequestParams r = null)
        {
            var sb = new StringBuilder();
            sb.Append("<iframe id=\"").Append(ID).Append("\" name=\"").Append(WebUtility.HtmlEncode(Name ?? "")).Append("\"");
            if (!string.IsNullOrEmpty(Src))
                sb.Append(" src=\"").Append(WebUtility.HtmlEncode(Src)).Append("\"");
            if (AllowFullscreen)
                sb.Append(" allowfullscreen");
            OzGPC_Model.Append(sb, Model?.Class);
            OzGPC_Model.Append(sb, Model?.CSS);
            OzGPC_Model.Append(sb, Model?.Visibility);
            sb.Append("></iframe>");
            return sb.ToString();
        }

        /// <summary>
        /// Loads the page in the frame again: the browsers get the frame anew.
        /// </summary>
        public void Reload()
        {
            Refresh();
        }
    }
}
