/*
 * Renders a grid cell as a td element with its ID and attributes, followed by its content. The
 * Title string is passed to Append, which writes the prepared data-title attribute from
 * OzGPC_GridTableData.
 */
using System.Text;

namespace Ozeki
{
    public class OzGPC_GridTableData_Model : OzGPC_TableData_Model
    {
        public string Title { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<td id=\"").Append(ID).Append("\"");

            Append(sb, Class);
            Append(sb, Title);
            Append(sb, RowSpan);
            Append(sb, ColSpan);
            Append(sb, JS);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);

            sb.Append(">");
            Append(sb, Content, req);
            sb.Append("</td>");

            return sb.ToString();
        }
    }
}
