/*
 * Builds a full-page tab control for a database with two tabs. "Execute" hosts an
 * OzGPC_Database_Test for the given database and templates, and "Saved SQL queries" hosts the
 * template manager's admin view. The tabs are added in that order, and each group of CSS.Box
 * changes is followed by a CSSUpdate call.
 */
namespace Ozeki
{
    public class OzGPC_SQLConsole : OzGPC_TabControl
    {
        public OzGPC_SQLConsole(OzC_Database database, OzSQLTemplate_Manager templates) : base(TabPosition.Top, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
        {
            setup();
            // The templates object is passed to both tabs: the Execute tab gets it and the
            // saved-queries tab shows its admin view.
            AddTabForm(database, templates);
            AddTabTemplates(templates);
        }
       private void setup()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();
        }
        private void AddTabForm(OzC_Database database, OzSQLTemplate_Manager templates)
        {
            OzGPC_Database_Test test = new OzGPC_Database_Test(database, templates);
            test.CSS.Box.Margin = "10px";
            test.CSSUpdate();
            OzGPC_TabItem tab = new OzGPC_TabItem("Execute", test);
            AddTab(tab);
        }
        private void AddTabTemplates(OzSQLTemplate_Manager templates)
        {
            // Admin builds the content shown in this tab. Both the content and the tab item are
            // set to full height.
            OzGPC content = templates.Admin();
            content.CSS.Box.Width = "100%";
            content.CSS.Box.Height = "100%";
            content.CSSUpdate();
            OzGPC_TabItem tab = new OzGPC_TabItem("Saved SQL queries", content);
            tab.CSS.Box.Height = "100%";
            tab.CSSUpdate();
            AddTab(tab);
        }
    }
}
