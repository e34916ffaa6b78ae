/*
 * Builds the database connections page: an item manager view over the shared connection manager,
 * limited to database connections, with the BlueGrid class on its grid.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Database connections")]
    [OzA_Icon("OzDatabaseConnection.svg")]
    [OzA_Description("You may add or remove database connections and execute SQL queries.")]
    public class Page_DatabaseConnections : OzGPC_List_FullWidth
    {
        public Page_DatabaseConnections()
        {
            OzConnectionManager connectionManager = OzConnectionManager.Instance;

            // The predicate keeps only OzC_Database instances from the shared manager's
            // connections; other connection types stay out of this view.
            var connectionManagerView = new OzGPC_ItemManagerView<OzC>(connectionManager,
                (x) => x is OzC_Database,
                typeof(OzTypeSelector_Database));

            connectionManagerView.Grid.AddClass("BlueGrid");

            Add(connectionManagerView);
        }
    }
}
