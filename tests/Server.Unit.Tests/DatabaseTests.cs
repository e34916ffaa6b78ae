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
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=ozekidb;Uid=ozekidb;Pwd=ozekidb;";

    static OzDatabaseConnStringGen_MySQL Details() =>
        new OzDatabaseConnStringGen_MySQL { Server = "127.0.0.1", Port = 3306, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };

    static List<string[]> Query(string sql, params (string, object)[] values)
    {
        using var con = new MySqlConnection(ConnectionString);
        con.Open();
        using var cmd = new MySqlCommand(sql, con);
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        using var r = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i).ToString()).ToArray());
        return rows;
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    static void NewConnectionManager()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
    }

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
        Query("DROP TABLE IF EXISTS ozekimessagein, ozekimessageout");
        Query(layout);

        var tester = new OzC_TesterConnection { Name = "sqltester", IsReturnImmediately = true };
        var sender = new Sender { Name = "sqlsender" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("sqlout", sql, tester, OzRoutingAction.Move, false, false), new OzRoutingRule("sqlin", sender, sql, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        foreach (OzC c in new OzC[] { sql, tester, sender }) { OzConnectionManager.Instance.Add(c); c.Start(); }
        tester.Connect();
        sender.Connect();
        sql.Connect();
        try
        {
            WaitFor(() => sql.ConnectionState == OzConnectionState.Connected);
            Query("INSERT INTO ozekimessageout (receiver, msg, status) VALUES (@r, @m, 'send'), (@r, @m2, 'send')", ("@r", "+36201234567"), ("@m", "first"), ("@m2", "second"));
            WaitFor(() => Query("SELECT status FROM ozekimessageout").All(r => r[0] == "sent"));

            sender.Msg.Out(new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Don't wait")));
            WaitFor(() => Query("SELECT sender, receiver, msg FROM ozekimessagein").Count == 1);
            Assert.Equal(new[] { "+36209999999", "+36201111111", "Don't wait" }, Query("SELECT sender, receiver, msg FROM ozekimessagein")[0]);
        }
        finally
        {
            sql.Disconnect();
        }
    }

    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    [Fact]
    public void SqlConsoleOfADatabaseConnectionRunsAQueryAndShowsTheRows()
    {
        NewConnectionManager();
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
            var page = new OzGPC_Database_Test(db, db.SavedQueryManager);
            page.IndexB();
            Field<OzGPC_CodeEditor>(page, "_sqlEditor").Value = "SELECT name, phone FROM consoletest";
            Field<OzGPC_Button>(page, "btnExecute").JS.CallOnClick(new OzAjaxUpdateArgs());

            string html = page.GetHTML();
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
        reporter.Config.DB.ConnectionDetails = Details();
        string layout = (string)typeof(OzMessageReporter_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reporter, null);
        Query("DROP TABLE IF EXISTS messagereport");
        Query(layout);

        var tester = new OzC_TesterConnection { Name = "reporttester", IsReturnImmediately = true };
        var sender = new Sender { Name = "reportsender" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("reportout", sender, tester, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        foreach (OzC c in new OzC[] { tester, sender }) { OzConnectionManager.Instance.Add(c); c.Start(); c.Connect(); }
        reporter.Connect();
        // In the program the communication feature starts the monitor and the reporting feature
        // registers every reporter with it.
        OzMessageDeliveryEngineMonitor.Instance.Start(ThreadPriority.Normal);
        OzMessageDeliveryEngineMonitor.Instance.RegisterWatcher(reporter);
        try
        {
            WaitFor(() => reporter.ConnectionState == OzConnectionState.Connected);
            var task = new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Reported"));
            sender.Msg.Out(task);
            WaitFor(() => Query("SELECT status FROM messagereport WHERE messagetext = @t", ("@t", "Reported")).Count > 0);
            Assert.Equal(new[] { "+36209999999", "+36201111111" }, Query("SELECT fromaddress, toaddress FROM messagereport WHERE messagetext = @t", ("@t", "Reported"))[0]);
        }
        finally
        {
            OzMessageDeliveryEngineMonitor.Instance.UnregisterWatcher(reporter);
            reporter.Disconnect();
        }
    }
}
