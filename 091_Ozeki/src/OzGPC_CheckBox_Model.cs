/*
 * Checkbox input model: it renders through the base input HTML with the type fixed to "checkbox",
 * and passes only its Checked value, not the caller's properties, to the inherited attribute step.
 */
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A checkbox input; Checked holds "checked" or null.
    /// </summary>
    public class OzGPC_CheckBox_Model : OzGPC_Input_Model
    {
        public string Checked { get; set; }

        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            return base.GetHTML("checkbox", req);
        }

        protected override void GetInherit(StringBuilder builder, params string[] properties)
        {
            base.GetInherit(builder, Checked);
        }
    }
}
