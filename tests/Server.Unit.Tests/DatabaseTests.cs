/*
 * Integration tests that run the program's database connections, reporters, SQL address books, SQL
 * exporters and B-tree store against live MySQL-protocol and PostgreSQL servers on the loopback,
 * plus a few checks that need no server. Query and PgQuery open a new client connection for each
 * call and return every row as strings, so tests set up tables and read results without going
 * through the code under test. WaitFor polls for about fifteen seconds and then asserts, which
 * covers the background threads that send, insert and write files. Most tests that add connections
 * first call NewConnectionManager to get a fresh connection manager. Each test drops and recreates
 * the tables it uses, because several tests reuse the same table names.
 */
using System.Reflection;
using MySql.Data.MySqlClient;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The database part against MariaDB (.ci/run starts it and creates the database ozekidb with
/// the user ozekidb).
/// </summary>
[Collection("Connection manager")]
public class DatabaseTests
{
    /// <summary>
    /// The login the helpers use. It names the same server, database and user as Details, so the
    /// test's own queries and the connection under test reach one database.
    /// </summary>
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=ozekidb;Uid=ozekidb;Pwd=ozekidb;";

    /// <summary>
    /// Returns a new details object on every call. A test that changes its Port, as the
    /// postponed-message test does, therefore changes no other test's settings.
    /// </summary>
    static OzDatabaseConnStringGen_MySQL Details() =>
        new OzDatabaseConnStringGen_MySQL { Server = "127.0.0.1", Port = 3306, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };

    static List<string[]> Query(string sql, params (string, object)[] values)
    {
        using var con = new MySqlConnection(ConnectionString);
        con.Open();
        using var cmd = new MySqlCommand(sql, con);
        // Binding the values rather than splicing them into the text lets test data carry quotes
        // without escaping.
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        using var r = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i).ToString()).ToArray());
        return rows;
    }

    /// <summary>
    /// Checks up to 150 times with 100 ms sleeps, about 15 s in all, and stops early once done is
    /// true. The final Assert evaluates done again, so a condition that turns true just after the
    /// last sleep still passes. One that never turns true fails the test instead of hanging it.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>
    /// Uses reflection to put a new object, made with the non-public constructor, into the private
    /// static _instance. Connections added by earlier tests therefore do not linger. It then starts
    /// the background feature, whose scheduled list the periodic-reconnect test reads.
    /// </summary>
    static void NewConnectionManager()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
    }

    /// <summary>
    /// Declares no members of its own. It is a connection marked as an SMS application, so its
    /// Msg.Out gives the tests a message source for the router.
    /// </summary>
    class Sender : OzC, IOzSMSApplication
    {
    }

    [Fact]
    public void RowsOfTheOutgoingTableAreSentAndIncomingMessagesAreInserted()
    {
        NewConnectionManager();
        var sql = new OzC_DBMessaging_MySQL { Name = "sqlmsg" };
        sql.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        // The tables as the connection's "Table layout" tab gives them.
        string layout = (string)typeof(OzC_DBMessaging_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sql, null);
        // The tables are dropped first so that rows left by an earlier test or run do not count
        // toward the waits below.
        Query("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout");
        // The sample layout string is executed as it is and creates both the incoming and the
        // outgoing table.
        Query(layout);

        var tester = new OzC_TesterConnection { Name = "sqltester", IsReturnImmediately = true };
        var sender = new Sender { Name = "sqlsender" };
        // A routing rule manager of the test's own, made through its non-public constructor.
        // UpdateCache then makes the router use its two rules. sqlout moves what the database
        // connection reads to the tester, and sqlin moves the sender's messages into the database
        // connection.
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("sqlout", sql, tester, OzRoutingAction.Move, false, false), new OzRoutingRule("sqlin", sender, sql, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        // Every connection is added to the manager and started before any of them is asked to
        // connect.
        foreach (OzC c in new OzC[] { sql, tester, sender }) { OzConnectionManager.Instance.Add(c); c.Start(); }
        tester.Connect();
        sender.Connect();
        sql.Connect();
        try
        {
            // The rows are inserted only after the database connection reports Connected.
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            // Both rows get status 'send', the value the connection picks up. The wait that
            // follows expects every row to reach 'sent'.
            Query("INSERT INTO ozekimessageout (receiver, msg, status) VALUES (@r, @m, 'send'), (@r, @m2, 'send')", ("@r", "+36201234567"), ("@m", "first"), ("@m2", "second"));
            // All is true for an empty result too, so this wait means something only because the
            // insert above added two rows.
            WaitFor(() => Query("SELECT status FROM ozekimessageout").All(r => r[0] == "sent"));

            // The assert below shows the message's second argument stored in the sender column,
            // its fourth in receiver and its text in msg.
            sender.Msg.Out(new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Don't wait")));
            WaitFor(() => Query("SELECT sender, receiver, msg FROM ozekimessagein").Count == 1);
            Assert.Equal(new[] { "+36209999999", "+36201111111", "Don't wait" }, Query("SELECT sender, receiver, msg FROM ozekimessagein")[0]);
        }
        finally
        {
            // Disconnecting in finally stops the connection even when a wait above fails.
            sql.Disconnect();
        }
    }

    /// <summary>
    /// A database messaging connection with periodic reconnects, disconnected (deleted), leaves no
    /// reconnect scheduled: the scheduled job was never kept, so it was never taken out.
    /// </summary>
    [Fact]
    public void ADisconnectedConnectionLeavesNoPeriodicReconnectScheduled()
    {
        // A test of its own: the database connection has periodic reconnects turned on and is
        // added and started, without any routing.
        NewConnectionManager();
        var sql = new OzC_DBMessaging_MySQL { Name = "sqlperiodic" };
        sql.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        sql.ConfigOfDBConnection.UsePeriodicReconnects = true;
        OzConnectionManager.Instance.Add(sql);
        sql.Start();
        sql.Connect();
        // Waits until a copy of the background scheduler's list holds a job whose Function starts
        // with the connection's enableReconnect name. This proves the job exists before the
        // disconnect.
        WaitFor(() => OzFeatureBackground.Instance.BackgroundThreadCPUAsync.GetScheduledListCopy().Any(j => j.Function.StartsWith("OzC_DatabaseMessaging/enableReconnect")));

        sql.Disconnect();

        // There is no wait between Disconnect and this check, so the job must be gone from the
        // scheduled list by the time Disconnect returns.
        Assert.DoesNotContain(OzFeatureBackground.Instance.BackgroundThreadCPUAsync.GetScheduledListCopy(), j => j.Function.StartsWith("OzC_DatabaseMessaging/enableReconnect"));
    }

    /// <summary>
    /// Each message routed to the connection is one row and an accepted submit (the submit timed
    /// out, the connection reconnected and the message came again as a second row).
    /// </summary>
    [Fact]
    public void EachIncomingMessageIsAcceptedAndInsertedOnce()
    {
        // This test does not call NewConnectionManager. It runs with whichever connection manager
        // the earlier tests left in place.
        var sql = new OzC_DBMessaging_MySQL { Name = "sqlonce" };
        sql.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        string layout = (string)typeof(OzC_DBMessaging_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sql, null);
        Query("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout");
        Query(layout);
        var phone = AppConnectionTests.RouteThrough(sql);
        try
        {
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            foreach (string text in new[] { "one", "two", "three" })
                AppConnectionTests.Send(phone, text);
            // First waits for all three sends to count as accepted on the phone side, then for
            // three rows in the table. A fourth row would fail the exact-count wait only if it
            // arrived within that window.
            WaitFor(() => phone.Accepted.Count == 3);
            WaitFor(() => Query("SELECT msg FROM ozekimessagein").Count == 3);
            // ORDER BY msg sorts alphabetically, so the expected order is one, three, two. The
            // check covers the content and count of the rows, not the order they arrived in.
            Assert.Equal(new[] { "one", "three", "two" }, Query("SELECT msg FROM ozekimessagein ORDER BY msg").Select(r => r[0]));
        }
        finally
        {
            sql.Disconnect();
        }
    }

    /// <summary>
    /// A message that comes while the connection's database is not connected is inserted once it
    /// is (it was kept aside for good).
    /// </summary>
    [Fact]
    public void AMessageThatCameWhileTheDatabaseWasNotConnectedIsInsertedAfterTheReconnect()
    {
        // A server that takes the connection and never answers: the database stays connecting.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Port 0 lets the operating system pick a free port. The listener accepts the TCP
        // connection, but the test never reads or writes on it.
        silent.Start();
        var sql = new OzC_DBMessaging_MySQL { Name = "sqllater" };
        var details = Details();
        // The chosen port is read back from LocalEndpoint and put into the details, so the
        // connection dials the listener instead of the database.
        details.Port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
        sql.ConfigOfDBConnection.DB.ConnectionDetails = details;
        string layout = (string)typeof(OzC_DBMessaging_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sql, null);
        Query("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout");
        Query(layout);
        var phone = AppConnectionTests.RouteThrough(sql);
        try
        {
            // The messaging connection itself reaches Connected even though its database link is
            // still waiting on the listener.
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            AppConnectionTests.Send(phone, "later");
            // The message sent through the phone is expected in the connection's postponed
            // incoming queue, one entry, rather than in the table.
            WaitFor(() => sql.Msg.Qm.In_Processing_Postponed.Count == 1);

            // The connection is disconnected, the port on the details object assigned above is set
            // back to the real server, and the connection is connected again. The test then
            // expects the kept message as a single row.
            sql.Disconnect();
            details.Port = 3306;
            sql.Connect();
            WaitFor(() => Query("SELECT msg FROM ozekimessagein").Count == 1);
        }
        finally
        {
            sql.Disconnect();
            // The listener is stopped in finally so its port is released even when a wait fails.
            silent.Stop();
        }
    }

    /// <summary>
    /// An insert that fails while the connection still counts its database as connected (the
    /// server just went away) is kept by the fail safe execution the connection turns on, and
    /// runs when the database is connected again.
    /// </summary>
    [Fact]
    public void AMessageWhoseInsertFailedIsInsertedAfterTheReconnect()
    {
        var sql = new OzC_DBMessaging_MySQL { Name = "sqlfailsafe" };
        sql.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        string layout = (string)typeof(OzC_DBMessaging_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sql, null);
        // The _away table is dropped as well, in case an earlier run stopped between the two
        // renames.
        Query("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout, ozekimessagein_away");
        Query(layout);
        var phone = AppConnectionTests.RouteThrough(sql);
        try
        {
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            // Renaming the incoming table makes the insert fail while the server stays up. The
            // connection still counts its database as connected.
            Query("RENAME TABLE ozekimessagein TO ozekimessagein_away");
            AppConnectionTests.Send(phone, "during");
            // The phone still gets an accepted submit for the message whose insert will fail.
            WaitFor(() => phone.Accepted.Count == 1);
            // The pause gives the insert time to be tried against the missing table. Without it,
            // the table could come back before the attempt, and the test would pass without ever
            // taking the failing path.
            Thread.Sleep(1000);
            Query("RENAME TABLE ozekimessagein_away TO ozekimessagein");

            // A disconnect and reconnect follow the table's return. The test then waits for
            // exactly one row, the kept insert run once.
            sql.Disconnect();
            sql.Connect();
            WaitFor(() => Query("SELECT msg FROM ozekimessagein").Count == 1);
        }
        finally
        {
            sql.Disconnect();
        }
    }

    [Fact]
    public void RowsOfTheOutgoingTableAreSentOnPostgreSql()
    {
        // The same flow as the MySQL test, against PostgreSQL, with the tables written by hand
        // instead of taken from a sample layout.
        NewConnectionManager();
        var sql = new OzC_DBMessaging_PostgreSQL { Name = "pgmsg" };
        sql.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_PostgreSQL { Server = "127.0.0.1", Port = 5432, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };
        // The MySQL sample layout in PostgreSQL's types (.ci/run creates the database and user).
        PgQuery("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout");
        PgQuery("CREATE TABLE ozekimessagein (id serial PRIMARY KEY, sender varchar(255), receiver varchar(255), msg text, senttime varchar(100), receivedtime varchar(100), operator varchar(100), msgtype varchar(160), reference varchar(100))");
        PgQuery("CREATE TABLE ozekimessageout (id serial PRIMARY KEY, sender varchar(255), receiver varchar(255), msg text, senttime varchar(100), receivedtime varchar(100), reference varchar(100), status varchar(20), msgtype varchar(160), operator varchar(100), errormsg varchar(250))");

        var tester = new OzC_TesterConnection { Name = "pgtester", IsReturnImmediately = true };
        var sender = new Sender { Name = "pgsender" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("pgout", sql, tester, OzRoutingAction.Move, false, false), new OzRoutingRule("pgin", sender, sql, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        // Unlike the MySQL test, each connection is added, started and connected in one pass of
        // the loop.
        foreach (OzC c in new OzC[] { sql, tester, sender }) { OzConnectionManager.Instance.Add(c); c.Start(); c.Connect(); }
        try
        {
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            // The values are literals in the statement because PgQuery binds no parameters.
            PgQuery("INSERT INTO ozekimessageout (receiver, msg, status) VALUES ('+36201234567', 'first', 'send'), ('+36201234568', 'second', 'send')");
            // Counts only rows whose senttime is set and whose status is 'sent', and waits until
            // both inserted rows qualify.
            WaitFor(() => PgQuery("SELECT status FROM ozekimessageout WHERE senttime IS NOT NULL").Count(r => r[0] == "sent") == 2);

            sender.Msg.Out(new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Into the table")));
            WaitFor(() => PgQuery("SELECT sender, receiver, msg FROM ozekimessagein").Count == 1);
            Assert.Equal(new[] { "+36209999999", "+36201111111", "Into the table" }, PgQuery("SELECT sender, receiver, msg FROM ozekimessagein")[0]);
            // A quote in the text, with the replacement characters the connection starts with.
            sender.Msg.Out(new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "It's here")));
            // The doubled quote is SQL's escape inside a string literal. The query matches only if
            // the stored text has a single apostrophe, meaning the replacement characters left the
            // text unchanged.
            WaitFor(() => PgQuery("SELECT msg FROM ozekimessagein WHERE msg = 'It''s here'").Count == 1);
        }
        finally
        {
            sql.Disconnect();
        }
    }

    /// <summary>
    /// Works like Query but has no parameter list. Callers write the values into the statement
    /// text, doubling any quote.
    /// </summary>
    static List<string[]> PgQuery(string sql)
    {
        using var con = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=ozekidb;Username=ozekidb;Password=ozekidb");
        con.Open();
        using var cmd = new Npgsql.NpgsqlCommand(sql, con);
        using var r = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i).ToString()).ToArray());
        return rows;
    }

    /// <summary>
    /// Reads a private instance field by name from the object's runtime type. Type.GetField does
    /// not return private fields declared on base classes, so a missing name gives null and the
    /// GetValue call throws NullReferenceException.
    /// </summary>
    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    [Fact]
    public void SqlConsoleOfADatabaseConnectionRunsAQueryAndShowsTheRows()
    {
        NewConnectionManager();
        // A one-row table that the console query below reads back.
        Query("DROP TABLE IF EXISTS consoletest");
        Query("CREATE TABLE consoletest (name varchar(20), phone varchar(20))");
        Query("INSERT INTO consoletest VALUES (@n, @p)", ("@n", "Alice"), ("@p", "+36201111111"));
        var db = new OzC_Database_MySQL { Name = "sqlconsole" };
        db.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        OzConnectionManager.Instance.Add(db);
        db.Start();
        db.Connect();
        try
        {
            WaitFor(() => db.ConnectionState == OzConnectionState.Connected);
            // The SQL tab's Execute page: the query typed into its editor, then its Execute button.
            Assert.IsType<OzGPC_SQLConsole>(db.GetTestGPC());
            // IndexB is called before the private fields are read, and the test relies on it
            // having made the editor and the button.
            var page = new OzGPC_Database_Test(db, db.SavedQueryManager);
            page.IndexB();
            // The query is put straight into the editor's Value through its private field, as if
            // it had been typed.
            Field<OzGPC_CodeEditor>(page, "_sqlEditor").Value = "SELECT name, phone FROM consoletest";
            // The button's click handler is called with empty update arguments. The query is
            // expected to have run by the time the page is rendered.
            Field<OzGPC_Button>(page, "btnExecute").JS.CallOnClick(new OzAjaxUpdateArgs());

            string html = page.GetHTML();
            // Angle brackets around the values make the checks match table cell contents rather
            // than the same text anywhere else on the page.
            Assert.Contains(">Alice<", html);
            Assert.Contains(">+36201111111<", html);
            Assert.Contains("Number of records affected: 1", html);
        }
        finally
        {
            db.Disconnect();
        }
    }

    [Fact]
    public void MySqlReporterRecordsAMessage()
    {
        NewConnectionManager();
        var reporter = new OzMessageReporter_MySQL { Name = "sqlreporter" };
        // The reporter's database details come from its own Config, not from a connection's
        // ConfigOfDBConnection.
        reporter.Config.DB.ConnectionDetails = Details();
        string layout = (string)typeof(OzMessageReporter_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reporter, null);
        Query("DROP TABLE IF EXISTS messagereport");
        Query(layout);

        var tester = new OzC_TesterConnection { Name = "reporttester", IsReturnImmediately = true };
        var sender = new Sender { Name = "reportsender" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        // The only route is from the sender to the tester. The reporter is not on the message's
        // path; it sees the message through the monitor it is registered with.
        rules.Add(new[] { new OzRoutingRule("reportout", sender, tester, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        foreach (OzC c in new OzC[] { tester, sender }) { OzConnectionManager.Instance.Add(c); c.Start(); c.Connect(); }
        reporter.Connect();
        // In the program the communication feature starts the monitor and the reporting feature
        // registers every reporter with it.
        OzMessageDeliveryEngineMonitor.Instance.Start(ThreadPriority.Normal);
        // Registered only after the monitor is started.
        OzMessageDeliveryEngineMonitor.Instance.RegisterWatcher(reporter);
        try
        {
            WaitFor(() => reporter.ConnectionState == OzConnectionState.Connected);
            var task = new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Reported"));
            sender.Msg.Out(task);
            // Waits for any report row carrying this text, whatever its status.
            WaitFor(() => Query("SELECT status FROM messagereport WHERE messagetext = @t", ("@t", "Reported")).Count > 0);
            Assert.Equal(new[] { "+36209999999", "+36201111111" }, Query("SELECT fromaddress, toaddress FROM messagereport WHERE messagetext = @t", ("@t", "Reported"))[0]);
            // A quote in the text with no replacement characters configured.
            reporter.Config.ReplaceCharacter1 = new KeyValuePair<string, string>();
            sender.Msg.Out(new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "It's reported")));
            WaitFor(() => Query("SELECT status FROM messagereport WHERE messagetext = @t", ("@t", "It's reported")).Count > 0);
        }
        finally
        {
            // The reporter is unregistered from the process-wide monitor before it is
            // disconnected, so the monitor does not keep a reporter from a finished test.
            OzMessageDeliveryEngineMonitor.Instance.UnregisterWatcher(reporter);
            reporter.Disconnect();
        }
    }

    [Fact]
    public void PostgreSqlReporterCountsTheMessagesOfEachDayOfItsSampleTable()
    {
        // No database connection is set up for this reporter. Only its sample table text and its
        // message-count SQL are used.
        var reporter = new OzMessageReporter_PostgreSQL();
        PgQuery("DROP TABLE IF EXISTS messagereport");
        PgQuery((string)typeof(OzMessageReporter_PostgreSQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reporter, null));
        // Both rows fall on the same calendar day at different hours.
        PgQuery("INSERT INTO messagereport (messageid, datecreated, status) VALUES ('a', '2024-05-06 08:00:00', 'created'), ('b', '2024-05-06 18:00:00', 'created')");
        // Grouping by day turns the two rows into one, whose first cell is that day and whose
        // second cell is the count 2.
        Assert.Equal(new[] { "2024-05-06", "2" }, PgQuery(reporter.SQL_MessageCount("2024-05-01", "2024-05-31", ""))[0]);
    }

    [Fact]
    public void SqlQueryThatGroupsAndOrdersReturnsTheGroupedRows()
    {
        NewConnectionManager();
        // One entity description drives both the CREATE TABLE and the inserts, so the columns
        // match what OzSQLQuery reads back.
        var info = OzSQLEntityDescription.Create(typeof(OzCountry));
        Query("DROP TABLE IF EXISTS querytest");
        Query(OzPersistenceSQL_Base.CreateTableQuery("querytest", info));
        // Three inserts with one name repeated, so GroupBy on Name must reduce them to two rows.
        foreach (string name in new[] { "Hungary", "Austria", "Hungary" })
            Query(OzPersistenceSQL_Base.GenerateInsertQuery("querytest", info, new OzCountry { Name = name }, false));
        var db = new OzC_Database_MySQL { Name = "sqlquery" };
        db.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        OzConnectionManager.Instance.Add(db);
        db.Start();
        db.Connect();
        try
        {
            WaitFor(() => db.ConnectionState == OzConnectionState.Connected);
            var query = new OzSQLQuery<OzCountry>("querytest", info, db).Select().GroupBy(x => x.Name).OrderBy(x => x.Name);
            // OrderBy puts the grouped names in alphabetical order, giving exactly two names.
            Assert.Equal(new[] { "Austria", "Hungary" }, query.Query().Select(x => x.Name));
        }
        finally
        {
            db.Disconnect();
        }
    }

    // A reporter's Details link in the SMS Gateway's Reporting list opens the reporters' details
    // page (the SMS Gateway adds it for OzMessageReporter), which shows the reporter.
    [Fact]
    public void MySqlReportersDetailsLinkOpensItsDetailsPage()
    {
        // Sets up the web GUI and the reporting feature's site map before any page lookup.
        OzWebserverGui.Setup();
        OzFeatureReporting.Instance.Initialize();
        OzFeatureReporting.Instance.AddSitemapNodes();
        // A root node with a details page registered for OzMessageReporter, the page that FindPage
        // must reach from the reporter's link.
        var root = new OzGSN(OzSiteMap.PageName_Home);
        root.AddDetailsPage<OzMessageReporter>(true);
        var reporter = new OzMessageReporter_MySQL { Name = "detailsreporter" };
        OzMessageReporterManager.Instance.Add(reporter);
        try
        {
            // Read as the web server reads a query: a name given twice has its values joined.
            var values = System.Web.HttpUtility.ParseQueryString("a=" + reporter.GetURL());
            // The parsed collection is copied into a plain dictionary keyed by name, the form the
            // request and page constructors below take.
            var query = values.AllKeys.ToDictionary(k => k, k => values[k]);
            // The request is built from the value under "a", the reporter's URL, and FindPage must
            // resolve it to a page.
            var request = new OzGSNRequest(null, query["a"]);
            Assert.NotNull(root.FindPage(ref request));
            var page = new Page_Details<OzMessageReporter>();
            var r = new OzHttpRequestParams(null, page, null, query, new OzHttpResp(), page.ID);
            // IndexB gets the same query dictionary, and the rendered page must name the reporter.
            page.IndexB(r);
            Assert.Contains("detailsreporter", page.GetHTML(r));
        }
        finally
        {
            // Removed from the process-wide reporter manager so later tests don't see it.
            OzMessageReporterManager.Instance.Remove(reporter);
        }
    }

    [Fact]
    public void SqlAnywhereConnectionQueriesThroughTheOdbcDriverOfTheMachine()
    {
        NewConnectionManager();
        // What the program's loader stage does: the Windows kinds name their ADO.NET providers.
        new Loader_DatabaseWindows().CreateTypes(null);
        // The kind's own ODBC settings, pointed at the MariaDB driver installed here.
        var db = new OzC_Database_SQLAnywhere { Name = "sqlanywhere" };
        // The driver name must match an ODBC driver installed on the machine; here it points at
        // the MariaDB one.
        db.Preferenes.Driver = "{MariaDB Unicode}";
        db.Preferenes.Server = "127.0.0.1";
        db.Preferenes.Port = 3306;
        db.Preferenes.Database = "ozekidb";
        db.Preferenes.UserID = "ozekidb";
        db.Preferenes.Password = "ozekidb";
        OzConnectionManager.Instance.Add(db);
        db.Start();
        db.Connect();
        try
        {
            WaitFor(() => db.ConnectionState == OzConnectionState.Connected);
            // DATABASE() returns the current database, so a match shows the ODBC login reached the
            // configured database.
            Assert.Equal("ozekidb", db.GetString("SELECT DATABASE()"));
        }
        finally
        {
            db.Disconnect();
        }
    }

    [Fact]
    public void SqlAddressBookListsTheContactsOfItsQuery()
    {
        NewConnectionManager();
        Query("DROP TABLE IF EXISTS abcontacts");
        Query("CREATE TABLE abcontacts (name varchar(20), phone varchar(20))");
        Query("INSERT INTO abcontacts VALUES (@n, @p), (@n2, @p2)", ("@n", "Alice"), ("@p", "+36201111111"), ("@n2", "Bob"), ("@p2", "+36202222222"));
        var db = new OzC_Database_MySQL { Name = "abdatabase" };
        db.ConfigOfDBConnection.DB.ConnectionDetails = Details();
        OzConnectionManager.Instance.Add(db);
        db.Start();
        db.Connect();
        try
        {
            WaitFor(() => db.ConnectionState == OzConnectionState.Connected);
            // The AS aliases name the columns Name and Phone, the names the book maps onto its
            // contacts.
            var book = new OzAddressBook_SQL { Name = "sqlbook", DatabaseConnection = db, SQLQuery = "SELECT name AS Name, phone AS Phone FROM abcontacts" };
            book.Refresh();
            // Sorted by name, so the second entry is the second inserted contact.
            var contacts = book.Select().Query().OrderBy(c => c.Name).ToList();
            Assert.Equal(new[] { "Alice", "Bob" }, contacts.Select(c => c.Name));
            Assert.Equal("+36202222222", contacts[1].PhoneNumber);

            // A query that fails keeps the contacts it had.
            book.SQLQuery = "SELECT name FROM nosuchtable";
            // The new query names a table that does not exist. After Refresh the count must still
            // be 2.
            book.Refresh();
            Assert.Equal(2, book.Count);
        }
        finally
        {
            db.Disconnect();
        }
    }

    [Fact]
    public void SqlExportWritesATableAndItsRowsThatTheDatabaseTakes()
    {
        OzFeatureSQLExport.Instance.Initialize();
        var export = OzExportImportProviderFactory.Instance.CreateProvider<OzCountry>("SQL");
        string path = Path.Combine(Path.GetTempPath(), "oz-sqlexport-" + Guid.NewGuid().ToString("N") + ".sql");
        string written = null;
        // The handler acts only at progress 100. The ?? "" turns a null path into an empty one, so
        // a finished export always ends the wait and the assert then checks the path itself.
        export.OnExportProgress += (_, e) => { if (e.Progress == 100) written = e.Path ?? ""; };
        // The apostrophe in one name checks that the generated SQL quotes values so the server
        // accepts them.
        export.Export(new[] { new OzCountry { Name = "Hungary" }, new OzCountry { Name = "Aus'tria" } }, path);
        WaitFor(() => written != null);
        try
        {
            Assert.Equal(path, written);
            Query("DROP TABLE IF EXISTS ozcountry");
            // Each non-blank line is run as one statement, so the export must write one whole
            // statement per line.
            foreach (string statement in File.ReadAllLines(path).Where(x => x.Trim().Length > 0))
                Query(statement);
            Assert.Equal(new[] { "Aus'tria", "Hungary" }, Query("SELECT name FROM ozcountry ORDER BY name").Select(r => r[0]));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Exists only to make the protected GetExportProvider callable. It offers CSV and SQL for
    /// OzC_CameraDevice and passes null for the other two arguments.
    /// </summary>
    class CameraListExport : OzGPC_GridExportImport_C
    {
        public CameraListExport() : base(new List<OzExportImportTypes> { OzExportImportTypes.CSV, OzExportImportTypes.SQL }, null, null, typeof(OzC_CameraDevice)) { }
        public OzExportImport<OzC> Provider(OzExportImportTypes format) => GetExportProvider(format);
    }

    [Fact]
    public void CameraListExportsItsCamerasAsCsvAndSql()
    {
        OzFeatureSQLExport.Instance.Initialize();
        var control = new CameraListExport();
        Assert.NotNull(control.Provider(OzExportImportTypes.CSV));
        var export = control.Provider(OzExportImportTypes.SQL);
        string path = Path.Combine(Path.GetTempPath(), "oz-camexport-" + Guid.NewGuid().ToString("N") + ".sql");
        string written = null;
        export.OnExportProgress += (_, e) => { if (e.Progress == 100) written = e.Path ?? ""; };
        export.Export(new OzC[] { new OzC_CameraDevice { Name = "cam1" } }, path);
        WaitFor(() => written != null);
        try
        {
            Assert.Equal(path, written);
            // The export must write this exact line, with the table and column names shown, and
            // the camera's name quoted.
            Assert.Contains("INSERT INTO OzManagedItemWithVisibleName (name) VALUES ('cam1');", File.ReadAllLines(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    // The camera list's Export writes the file, then shows its download link at the browser's
    // next poll (the link is hidden until a file is written).
    [Fact]
    public void CameraListExportShowsTheDownloadLinkAtTheNextPoll()
    {
        // A fresh connection manager with one camera, so the camera list's grid has exactly that
        // item to export.
        NewConnectionManager();
        OzConnectionManager.Instance.Add(new OzC_CameraDevice { Name = "cam1" });
        var grid = ((OzGPC_ItemManagerView<OzC>)new Page_CameraRecorder_Cameras().Content).Grid;
        var control = (OzGPC_GridExportImport<OzC>)grid.Model.ExportImport;
        // A local helper that reads one of the export control's private child controls by field
        // name.
        OzGPC part(string name) => (OzGPC)typeof(OzGPC_GridExportImport<OzC>).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        var session = new OzHttpSession("exporttab") { UserID = "admin" };
        // Every request shares one session with a user ID, as successive calls from one browser
        // tab would.
        OzHttpRequestParams request(Dictionary<string, string> values, string id) => new OzHttpRequestParams(null, null, session, values, new OzHttpResp(), id);
        // The control is rendered once first, as on a page load, before the click arrives.
        control.EvaluteToString(request(new Dictionary<string, string>(), null));
        var link = (OzGPC_Hyperlink)part("_link");
        // The click is sent to the export button's own ID and must be handled, so the call must
        // return true.
        Assert.True(control.IndexAjax_UpdateRequestedByID(request(new Dictionary<string, string> { ["ca"] = "OnClick" }, part("_exportBtn").ID)));
        // The button being enabled again is what the test takes as the end of the export.
        WaitFor(() => part("_exportBtn").Enabled == true);
        // The written file's link is the data folder's relative URI, so its space is escaped.
        string file = Path.Combine(ZenbeNex.DataDir, Uri.UnescapeDataString(link.Href.TrimStart('/')));
        Assert.Contains("cam1", File.ReadAllText(file));
        var poll = request(new Dictionary<string, string>(), null);
        // A poll with no values, answered by updating only what changed since the last render.
        control.IndexAjax_UpdateIfNecessary(poll);
        File.Delete(file);
        // The poll's JSON response is read as a list of updates; exactly one must be for the
        // link's ID.
        var update = System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, string>>>(poll.Response.ToJson()).Single(x => x["id"] == link.ID);
        // The link's update data carries no display setting, so the link is no longer hidden.
        Assert.DoesNotContain("display", update["data"]);
    }

    [Fact]
    public void BtreeDatabaseStoreKeepsItemsOnDiskAcrossARestart()
    {
        // The B-tree store writes through background jobs, so the background feature must be
        // running.
        OzFeatureBackground.Instance.Start();
        string dir = Path.Combine(Path.GetTempPath(), "oz-btree-" + Guid.NewGuid().ToString("N"));
        try
        {
            var book = new OzAddressBook_Standard { Name = "btree" };
            book.MakePersistent(new OzPersistenceBtreeDatabaseConfig(dir, "c_"));
            var store = (OzPersistenceBtreeDatabase<OzContact>)book.PersistentStorage;
            // Until the stored records are read back, items stay in memory only.
            Func<OzAddressBook, Func<bool>> loaded = b => () => Field<bool>(b.PersistentStorage, "_isPersistent");
            WaitFor(loaded(book));
            book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
            book.Add(new OzContact { Name = "Bob", PhoneNumber = "+36202222222" });
            var bob = book.Select().Query().Single(c => c.Name == "Bob");
            // Waits until both contacts are on disk and no add jobs are queued. Removing one
            // before its add is written would test a different path.
            WaitFor(() => store.AddedToDisk == 2 && store.AddJobCount == 0);
            // A removed item is deleted from the disk too.
            book.Remove(bob);
            WaitFor(() => store.DeletedFromDisk == 1);
            // The database is closed so the second book can open the same files in the same
            // folder.
            store.Database.Close(out _);

            var again = new OzAddressBook_Standard { Name = "btree" };
            again.MakePersistent(new OzPersistenceBtreeDatabaseConfig(dir, "c_"));
            WaitFor(loaded(again));
            // After the restart only one contact remains, and it must be the one that was not
            // removed.
            Assert.Equal("+36201111111", again.Select().Query().Single().PhoneNumber);
        }
        finally
        {
            // Cleanup errors are ignored so they cannot hide the test's own result.
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    [Fact]
    public void BtreeDatabaseStoreKeepsAChangedIDAcrossARestart()
    {
        OzFeatureBackground.Instance.Start();
        string dir = Path.Combine(Path.GetTempPath(), "oz-btree-" + Guid.NewGuid().ToString("N"));
        try
        {
            var book = new OzAddressBook_Standard { Name = "btree" };
            book.MakePersistent(new OzPersistenceBtreeDatabaseConfig(dir, "c_"));
            var store = (OzPersistenceBtreeDatabase<OzContact>)book.PersistentStorage;
            WaitFor(() => Field<bool>(store, "_isPersistent"));
            var alice = new OzContact { Name = "Alice", PhoneNumber = "+36201111111" };
            book.Add(alice);
            WaitFor(() => store.AddedToDisk == 1 && store.AddJobCount == 0);
            // The contact's generated ID is changed to "alice". One delete on disk shows the
            // record under the old ID was removed.
            book.UpdateID(alice, alice.ID, "alice");
            WaitFor(() => store.DeletedFromDisk == 1);
            store.Database.Close(out _);

            var again = new OzAddressBook_Standard { Name = "btree" };
            again.MakePersistent(new OzPersistenceBtreeDatabaseConfig(dir, "c_"));
            WaitFor(() => Field<bool>(again.PersistentStorage, "_isPersistent"));
            // The reopened store holds one item, and it carries the new ID.
            Assert.Equal("alice", again.Select().Query().Single().ID);
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    /// <summary>
    /// A minimal record: ID is what the engine indexes by, and Text is written only by the
    /// serializer that includes it.
    /// </summary>
    class Named : IOzID { public string ID { get; set; } public string Text; }

    [Fact]
    public void BtreeDatabaseEngineStoresAnIDHashThatEveryRunComputesAlike()
    {
        string path = Path.Combine(Path.GetTempPath(), "oz-engine-" + Guid.NewGuid().ToString("N"));
        // This engine stores only the ID's UTF-8 bytes and rebuilds a record from them.
        var db = new OzDatabaseEngine(path, o => System.Text.Encoding.UTF8.GetBytes(((IOzID)o).ID),
            b => new Named { ID = System.Text.Encoding.UTF8.GetString(b) });
        Assert.True(db.Open(out _, false));
        Assert.True(db.Add(new Named { ID = "alice" }, out _));
        db.Close(out _);
        // A reopened index finds "alice" by this hash, so it must not change from run to run.
        byte[] index = File.ReadAllBytes(path + ".ozi");
        File.Delete(path + ".ozi");
        File.Delete(path + ".ozd");
        // The expected value is written into the test, so any hash that varies between processes
        // would fail here.
        Assert.Equal(92903040, CyneTraStrings.BytesToInt(index, 1));
    }

    [Fact]
    public void BtreeDatabaseEngineReadsARecordUpdatedInPlaceAfterAReopen()
    {
        OzFeatureBackground.Instance.Start();
        string path = Path.Combine(Path.GetTempPath(), "oz-engine-" + Guid.NewGuid().ToString("N"));
        // One factory for both opens keeps the serializers identical. A record is its ID and Text
        // joined by a newline and split back apart on read.
        Func<OzDatabaseEngine> engine = () => new OzDatabaseEngine(path, o => System.Text.Encoding.UTF8.GetBytes(((Named)o).ID + "\n" + ((Named)o).Text),
            b => new Named { ID = System.Text.Encoding.UTF8.GetString(b).Split('\n')[0], Text = System.Text.Encoding.UTF8.GetString(b).Split('\n')[1] });
        var db = engine();
        Assert.True(db.Open(out _, false));
        Assert.True(db.Add(new Named { ID = "alice", Text = "Hello there" }, out _));
        // The shorter record is written over the old one in its slot.
        Assert.True(db.UpdateRecord(new Named { ID = "alice", Text = "Hi" }, out _));
        db.Close(out _);
        var again = engine();
        // The reopen loads the index from disk, so the record is found only if the in-place update
        // left the index valid.
        Assert.True(again.Open(out _));
        again.GetRecord("alice", out var rec, out _);
        again.Close(out _);
        File.Delete(path + ".ozi");
        File.Delete(path + ".ozd");
        Assert.Equal("Hi", ((Named)rec).Text);
    }

    [Fact]
    public void BtreeDatabaseStoreKeepsNoOldRecordReadWhileTheSlotWasOverwritten()
    {
        string path = Path.Combine(Path.GetTempPath(), "oz-store-" + Guid.NewGuid().ToString("N") + ".ozd");
        var reading = new ManualResetEventSlim();
        var go = new ManualResetEventSlim();
        // No serializer is given. The deserializer signals that a read is under way and then
        // blocks for up to a second, which holds a read open midway.
        var store = new OzDatabaseStore(path, null, b =>
        {
            reading.Set();
            go.Wait(1000);
            return new Named { ID = System.Text.Encoding.UTF8.GetString(b) };
        });
        Assert.True(store.Open(out _));
        // A capacity of three bytes fits both "old" and "new", so the second Add writes into the
        // same slot.
        var rec = new OzIndexRecord { CapacityInBytes = 3 };
        Assert.True(store.Add(rec, System.Text.Encoding.UTF8.GetBytes("old"), out _));
        var read = Task.Run(() => store.GetRecord(rec, out _, out _));
        // Waits until the reader is inside the deserializer, so the overwrite starts while the old
        // bytes are being read.
        reading.Wait(1000);
        var overwrite = Task.Run(() => store.Add(rec, System.Text.Encoding.UTF8.GetBytes("new"), out _));
        // The overwrite gets up to 300 ms, during which it may be waiting on the blocked read.
        overwrite.Wait(300);
        // Releases the reader. Both tasks then finish before the slot is read again.
        go.Set();
        Task.WaitAll(read, overwrite);
        store.GetRecord(rec, out var now, out _);
        store.Close(out _);
        File.Delete(path);
        // The final read must see the overwritten value, not the one read while the overwrite was
        // going on.
        Assert.Equal("new", now.ID);
    }

    [Fact]
    public void SqlExpressSettingsGiveTheClientItsServerPortAndLogin()
    {
        // The default details of a new SQL Express connection, cast to their specific type so the
        // server fields can be set.
        var express = (OzDatabaseConnStringGen_SQLExpress)new OzC_Database_SQLExpress().ConfigOfDBConnection.DB.ConnectionDetails;
        // The defaults: named pipes on the local instance, Windows login.
        var client = new System.Data.SqlClient.SqlConnectionStringBuilder(express.MakeConnectionString());
        Assert.Equal(@"localhost\SQLEXPRESS", client.DataSource);
        Assert.True(client.IntegratedSecurity);

        express.Server = "db1";
        // Port is a string here. The connection string joins it to the server with a comma.
        express.Port = "1433";
        express.UserID = "sa";
        express.Password = "pw";
        express.TrustedConnection = false;
        client = new System.Data.SqlClient.SqlConnectionStringBuilder(express.MakeConnectionString());
        // With TrustedConnection off, the client must get a SQL login with the user and password,
        // and integrated security off.
        Assert.Equal(("db1,1433", "sa", "pw", false), (client.DataSource, client.UserID, client.Password, client.IntegratedSecurity));
    }

    [Fact]
    public void SqlAddressBookThatIsNotConnectedKeepsItsContacts()
    {
        NewConnectionManager();
        // The database connection has no details and is never connected, so the book's refresh
        // cannot reach a server.
        var book = new OzAddressBook_SQL { Name = "offlinebook", DatabaseConnection = new OzC_Database_MySQL { Name = "offlinedb" } };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        OzAddressBookRefreshArgs.State? refreshed = null;
        book.OnRefreshed += (_, e) => refreshed = e.RefreshState;
        book.Refresh();
        // Refresh reports Failed through OnRefreshed, and the contact added beforehand remains.
        Assert.Equal(OzAddressBookRefreshArgs.State.Failed, refreshed);
        Assert.Equal(1, book.Count);
    }

    [Fact]
    public void SqlExportOfNoItemsWritesNoFile()
    {
        OzFeatureSQLExport.Instance.Initialize();
        var export = OzExportImportProviderFactory.Instance.CreateProvider<OzCountry>("SQL");
        string path = Path.Combine(Path.GetTempPath(), "oz-sqlexport-" + Guid.NewGuid().ToString("N") + ".sql");
        // done and written are kept apart because the expected path here is null, which alone
        // could not tell a finished export from a pending one.
        bool done = false;
        string written = "";
        export.OnExportProgress += (_, e) => { if (e.Progress == 100) { written = e.Path; done = true; } };
        export.Export(new OzCountry[0], path);
        WaitFor(() => done);
        // With nothing to export, the final progress report carries no path and no file is
        // created.
        Assert.Null(written);
        Assert.False(File.Exists(path));
    }
}
