/*
 * Renders a separator as a div whose mousedown handler calls the client function
 * CallOnSplitterMouseDown with the div itself, which starts a drag. The div wraps the grip image,
 * and IndexChildren hands that image to the base traversal as the only child.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzGPC_SplitterSeparator_Model : OzGPC_Model
    {
        public OzGPC_Image Img { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id='").Append(ID).Append("'");
            Append(sb, Class);
            sb.Append(" onmousedown='CallOnSplitterMouseDown(true, this);'");
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CSS);
            sb.Append(">");
            Append(sb, Img, req);
            sb.Append("</div>");
            return sb.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(Img, function);
        }
    }
}
