/*
 * Builds the setup view for fail-safe execution. A subtitle's text asks for regular expressions
 * that pick the SQL commands to protect. Below it comes the grid-with-form admin view of the
 * manager's FailedQueryStorePattern, which holds those patterns.
 */
using System.Linq.Expressions;

namespace Ozeki
{
  public class OzGPC_DatabaseQueryPattern : OzGPC_List
  {
    public OzGPC_DatabaseQueryPattern(OzDatabaseFailedQueryManager connection)
    {
      this.CSS.Box.Flex = "1";
      this.CSSUpdate();

      OzGPC_SectionSubTitle ozGpcSectionSubTitle = new OzGPC_SectionSubTitle("SQL command setup");
      ozGpcSectionSubTitle.Information = new OzGPC_HtmlRaw("Please provide the reqular expressions, to match which SQL commands should be executed in a fail safe way. We recommend you to only list commands, that modify the data in your database. In most cases there is no point to execute SQL Select statements or other information query routines.");
      ozGpcSectionSubTitle.TitleContainer.CSS.Box.PaddingTop = "0px";
      ozGpcSectionSubTitle.TitleContainer.CSSUpdate();

      this.Add<OzGPC_SectionSubTitle>(ozGpcSectionSubTitle);
      this.Add(connection.FailedQueryStorePattern.Admin(OzAdminType.GridWithForm));
    }
  }
}
