/*
 * Wraps the year-and-month control's Main list in a div that carries the control's id, class, CSS,
 * script and custom data.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_DateYearAndMonth_Model : OzGPC_Input_Model
    {
        public OzGPC_List Main { get; set; }
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Child lookups cover only Main, which holds the year box and month combo box; the
            // base model's children are not searched.
            return base.IndexChildren(Main, function); ;
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id='").Append(this.ID).Append("'");
            OzGPC_Model.Append(sb, this.Class);
            OzGPC_Model.Append(sb, this.CSS);
            OzGPC_Model.Append(sb, this.JS);
            OzGPC_Model.Append(sb, this.CustomData);
            sb.Append(">");
            OzGPC_Model.Append(sb, Main, req);
            sb.Append("</div>");
            return sb.ToString();
        }
    }
}
