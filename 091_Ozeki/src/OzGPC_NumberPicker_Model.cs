/*
 * Renders a number input whose step, min and max attributes come from Step, MinValue and MaxValue,
 * handed to the base input markup through GetInherit.
 */
using System.Text;

namespace Ozeki
{
public class OzGPC_NumberPicker_Model : OzGPC_Input_Model
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public string Step { get; set; }

        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            return base.GetHTML("number", req);
        }

        protected override void GetInherit(StringBuilder builder, params string[] properties)
        {
            // Any properties passed in are ignored; these three attributes are always sent
            // instead.
            base.GetInherit(builder, "step='" + Step + "'", "min='" + MinValue.ToString() + "'", "max='" + MaxValue.ToString() + "'");
        }
    }
}
