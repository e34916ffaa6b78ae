/*
 * Builds the view of commands the failed-query manager holds as failed. It shows a subtitle with
 * explanatory text, then the FailedQueries grid with an extra "Execute now" button. The database
 * and the manager are kept in fields so the button can hand the listed commands back to that
 * database.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
  public class OzGPC_DatabaseQueryFailed : OzGPC_List
  {
    private OzC_Database _database;
    private OzDatabaseFailedQueryManager _failedQueryManager;

    public OzGPC_DatabaseQueryFailed(OzC_Database database, OzDatabaseFailedQueryManager failedQueryManager)
    {
      this._database = database;
      this._failedQueryManager = failedQueryManager;

      this.CSS.Box.Flex = "1";
      this.CSSUpdate();

      OzGPC_SectionSubTitle ozGpcSectionSubTitle = new OzGPC_SectionSubTitle("Execution error");
      ozGpcSectionSubTitle.Information = new OzGPC_HtmlRaw("The following queries could not be executed. Command execution has been attempted 5 times for them. No more attempts are scheduled for the future for these queries.");
      ozGpcSectionSubTitle.TitleContainer.CSS.Box.PaddingTop = "0px";
      ozGpcSectionSubTitle.TitleContainer.CSSUpdate();

      this.Add<OzGPC_SectionSubTitle>(ozGpcSectionSubTitle);

      // The Grid admin view must be an OzGPC_Grid<OzSQLCommand>, because its ActionsButtons is
      // used just below.
      OzGPC_Grid<OzSQLCommand> grid = failedQueryManager.FailedQueries.Admin(OzAdminType.Grid) as OzGPC_Grid<OzSQLCommand>;

      OzGPC_Button ozGpcButton = new OzGPC_Button("Execute now");
      ozGpcButton.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(this.ButtonExecuteNow_OnClick);

      grid.ActionsButtons.Add(ozGpcButton);

      this.Add<OzGPC_Grid<OzSQLCommand>>(grid);
    }

    /// <summary>
    /// Calls TryExecute on the failed list. Every command in that list is taken out of it and
    /// executed again on the stored database.
    /// </summary>
    private void ButtonExecuteNow_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      this._failedQueryManager.FailedQueries.TryExecute(this._database);
    }
  }
}
