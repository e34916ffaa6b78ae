/*
 * Renders the orientation control as an empty div that carries only its id and CSS, with no
 * children or visible content.
 */
using System.Text;

namespace Ozeki
{
    public class OzGPC_DeviceOrientation_Model : OzGPC_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id='").Append(this.ID).Append("'");
            OzGPC_Model.Append(sb, this.CSS);
            sb.Append("></div>");
            return sb.ToString();
        }
    }
}
