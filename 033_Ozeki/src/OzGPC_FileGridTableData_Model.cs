using System.Linq;
using System.Text;

namespace Ozeki
{
  #region OzGPC_FileGridTableData_Model

  /// <summary>
  /// Renders a table data (td) element containing other elements, and usable in grid tables.
  /// </summary>
  public class OzGPC_FileGridTableData_Model : OzGPC_GridTableData_Model
  {
    #region GetHTML : string
    /// <summary>
    /// Returns the HTML of this model's GPC.
    /// </summary>
    public override string GetHTML(OzHttpRequestParams req = null)
    {
      var s = new StringBuilder();

      // Attributes are written inside the opening tag, before ">", and the child content comes
      // after it; this order gives valid td markup.
      s.Append("<td");
      Append(s, Class);
      Append(s, Title);
      Append(s, RowSpan);
      Append(s, ColSpan);
      Append(s, JS);
      Append(s, CSS);
      Append(s, Enabled);
      Append(s, Visibility);
      s.Append(">");
      // Child GPCs receive the same request, so they can render against it.
      Append(s, Content, req);
      s.Append("</td>");

      return s.ToString();
    }
    #endregion GetHTML : string
  }

  #endregion OzGPC_FileGridTableData_Model

}
