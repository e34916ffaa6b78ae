/*
 * Renders the Snap control as one self-closing canvas element whose id is the control's ID, with
 * tabindex making it keyboard-focusable and its CSS appended.
 */
using System.Text;

namespace Ozeki
{
    public class OzGPC_Snap_Model : OzGPC_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder htmlB = new StringBuilder();

            htmlB.Append("<canvas id='").Append(ID).Append("'");
            htmlB.Append(" tabindex='1'");
            Append(htmlB, CSS);
            htmlB.Append("/>");

            return htmlB.ToString();
        }
    }
}
