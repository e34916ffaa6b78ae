/*
 * Renders a video element with controls and the model's class, CSS, autoplay, enabled, visibility
 * and script attributes. Source goes into a single source tag, and fallback text follows it.
 */
using System.Net;
using System.Text;

namespace Ozeki
{
    public class OzGPC_Video_Model : OzGPC_Model
    {
        public string Source { get; set; }
        public string AutoPlay { get; set; }
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<video id=\"").Append(ID)
                    .Append("\" controls");
            //class
            Append(builder, Class);
            Append(builder, CSS);
            // AutoPlay is the literal "autoplay" or an empty string, as set by OzGPC_Video.
            Append(builder, AutoPlay);

            Append(builder, Enabled);
            Append(builder, Visibility);

            Append(builder, JS);

            // Source is HTML-encoded so that a quote in the URL cannot end the src attribute; a"b
            // becomes a&quot;b.
            builder.Append("><source src=\"" + WebUtility.HtmlEncode(Source) + "\">Your browser does not support the video tag.</video>");
            return builder.ToString();
        }
    }
}
