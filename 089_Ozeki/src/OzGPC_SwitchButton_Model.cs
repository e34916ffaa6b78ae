/*
 * Renders the switch as a div carrying the control ID and shared attributes, holding a checkbox
 * with ID plus "_Switch" and a matching label.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>For internal use only</summary>
    public class OzGPC_SwitchButton_Model : OzGPC_Input_Model
    {
        public string IsChecked { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder resp = new StringBuilder();

            resp.Append("<div id=\"").Append(ID).Append("\"");
            OzGPC_Model.Append(resp, Required);
            OzGPC_Model.Append(resp, Visibility);
            OzGPC_Model.Append(resp, Class);
            OzGPC_Model.Append(resp, CSS);
            OzGPC_Model.Append(resp, JS);
            resp.Append(">");

            resp.Append("<input id=\"").Append(ID).
                Append("_Switch\" type=\"checkbox\" class=\"cmn-toggle cmn-toggle-round-flat\"");
            OzGPC_Model.Append(resp, Enabled);
            // Puts the IsChecked string into the checkbox markup.
            OzGPC_Model.Append(resp, IsChecked);
            // The handler is passed the outer div's ID, not the checkbox's.
            resp.Append(" onchange=\"OnSwitchChange(this, '").Append(ID).Append("');\"/>");

            // The label's "for" matches the checkbox ID, so clicking the label toggles the
            // checkbox.
            resp.Append("<label for=\"").Append(ID).Append("_Switch\"></label></div>");

            return resp.ToString();
        }
    }
}
