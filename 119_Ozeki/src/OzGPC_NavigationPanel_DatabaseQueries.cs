/*
 * Puts the three query views under Waiting, Failed and Setup nodes of a client-side navigation
 * panel. All three receive the same failed-query manager, so they show different parts of one
 * shared command state.
 */
namespace Ozeki
{
    public class OzGPC_NavigationPanel_DatabaseQueries : OzGPC_NavigationPanel
    {
        private OzC_Database _database;

        public OzGPC_NavigationPanel_DatabaseQueries(OzC_Database database, OzDatabaseFailedQueryManager failedQueryManager)
            : base(OzContentStoreMode.ClientSide)
        {
            _database = database;
            this.AddNode("Waiting", new OzGPC_DatabaseQueryPending(database, failedQueryManager));
            this.AddNode("Failed", new OzGPC_DatabaseQueryFailed(database, failedQueryManager));
            this.AddNode("Setup", new OzGPC_DatabaseQueryPattern(failedQueryManager));
        }
    }
}
