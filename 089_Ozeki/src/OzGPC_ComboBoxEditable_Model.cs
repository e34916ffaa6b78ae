/*
 * Renders an editable combo box as one outer div that carries the control's id, name and attribute
 * values. Inside it come the Input list's markup and then a nested options container. Child
 * lookups search the Input list first and fall back to the base combo box's own children.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_ComboBoxEditable_Model : OzGPC_ComboBox_Model
    {
        public OzGPC_List Input { get; set; } // combo box inputs
       
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // A true result from the Input search ends the walk here, so the base children are
            // searched only when Input does not satisfy the function.
            if (base.IndexChildren(Input, function)) {return true;}
            return base.IndexChildren(function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"").Append(ID).Append("\"")
               .Append(" name=\"").Append(Name).Append("\"");
            OzGPC_Model.Append(sb, Class);

            OzGPC_Model.Append(sb, Visibility);
            OzGPC_Model.Append(sb, Required);
            OzGPC_Model.Append(sb, IsReadOnly);
            OzGPC_Model.Append(sb, Enabled);
            OzGPC_Model.Append(sb, CSS);
            OzGPC_Model.Append(sb, JS);

            sb.Append(">");
            OzGPC_Model.Append(sb, Input, req);

            // The options container's id is the control id with OptionsList appended, so it sits
            // next to the outer div as a separate element.
            sb.Append("<div id=\"").Append(ID).Append("OptionsList").Append("\" class=\"selectBoxOptionContainer\">");
            OzGPC_Model.Append(sb, Options.ToList(), req);
            sb.Append("</div>");

            sb.Append("</div>");
            return sb.ToString();
        }
    }
}
