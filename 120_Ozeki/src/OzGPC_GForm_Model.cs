/*
 * Model of the generated form: it holds title, description, layout table, button list and
 * title-hiding style, and renders a wrapper div whose inner div contains the description, table
 * and buttons.
 */
using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_GForm_Model : OzGPC_Model
    {
        public string Title { get; set; }
        public OzGPC Description { get; set; }
        public OzGPC_Table Table { get; set; }
        public OzGPC_List ButtonList { get; set; }
        public string HideTitle { get; set; }

        /// <summary>
        /// Go through the model components.
        /// </summary>
        /// <param name="function">The predicate for the items.</param>
        /// <returns>Return true if the function returns true, or the function wasn't called.</returns>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Visits Description, Table, then ButtonList, stopping at the first that returns true.
            if (IndexChildren(Description, function)) return true;
            if (IndexChildren(Table, function)) return true;
            return IndexChildren(ButtonList, function);
        }

        public override String GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<div id='").Append(ID).Append("'");
            Append(builder, Class);
            Append(builder, Enabled);
            Append(builder, Visibility);
            Append(builder, CSS);
            Append(builder, JS);
            builder.Append(">");
            // Inner container with the suffix "_Form" and the GeneratedForm class, rendered inside
            // the outer element.
            builder.Append("<div id='").Append(ID).Append("_Form' class='GeneratedForm'>");

            Append(builder, Description, req);
            Append(builder, Table, req);
            Append(builder, ButtonList, req);

            builder.Append("</div>");
            builder.Append("</div>");
            return builder.ToString();
        }
    }
}
