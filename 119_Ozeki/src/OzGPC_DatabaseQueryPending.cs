/*
 * Builds the view of commands still waiting in the failed-query manager's pending list. It shows a
 * subtitle explaining why they wait, then the PendingQueries grid with an extra "Execute now"
 * button. The database and the manager are kept so the button can send the pending commands to
 * that database.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
  public class OzGPC_DatabaseQueryPending : OzGPC_List
  {
    private OzDatabaseFailedQueryManager _failedQueryManager;
    private OzC_Database _database;

    public OzGPC_DatabaseQueryPending(OzC_Database database, OzDatabaseFailedQueryManager failedQueryManager)
    {
      this._database = database;
      this._failedQueryManager = failedQueryManager;

      this.CSS.Box.Flex = "1";
      this.CSSUpdate();

      OzGPC_SectionSubTitle ozGpcSectionSubTitle = new OzGPC_SectionSubTitle("Waiting for execution");
      ozGpcSectionSubTitle.Information = new OzGPC_HtmlRaw("The following queries have not yet been executed, because either the database server was offline, or some unexpected error occured.");
      ozGpcSectionSubTitle.TitleContainer.CSS.Box.PaddingTop = "0px";
      ozGpcSectionSubTitle.TitleContainer.CSSUpdate();

      this.Add<OzGPC_SectionSubTitle>(ozGpcSectionSubTitle);

      // The Grid admin view must be an OzGPC_Grid<OzSQLCommand>, since its ActionsButtons is used
      // next.
      OzGPC_Grid<OzSQLCommand> grid = failedQueryManager.PendingQueries.Admin(OzAdminType.Grid) as OzGPC_Grid<OzSQLCommand>;

      OzGPC_Button ozGpcButton = new OzGPC_Button("Execute now");
      ozGpcButton.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(this.ButtonExecuteNow_OnClick);

      grid.ActionsButtons.Add(ozGpcButton);

      this.Add<OzGPC_Grid<OzSQLCommand>>(grid);
    }

    /// <summary>
    /// Works like the failed view's handler but on PendingQueries. The whole pending list is
    /// removed, and each command is passed to the stored database's Execute.
    /// </summary>
    private void ButtonExecuteNow_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      this._failedQueryManager.PendingQueries.TryExecute(this._database);
    }
  }

}
