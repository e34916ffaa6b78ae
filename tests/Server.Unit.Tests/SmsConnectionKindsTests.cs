using System.Net;
using System.Reflection;
using MySql.Data.MySqlClient;
using Ozeki;
using Xunit;
using static Server.Unit.Tests.AppConnectionTests;

namespace Server.Unit.Tests;

/// <summary>
/// The autoreply database application (004), the Orion Telekom protocol (051), the ParlayX
/// connections (007, 001) and the HTTP server connection (176).
/// </summary>
[Collection("Connection manager")]
public class SmsConnectionKindsTests
{
    /// <summary>
    /// Used only by the Sql helper to prepare fixtures; the connection under test gets the same
    /// details through its own generator below.
    /// </summary>
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=ozekidb;Uid=ozekidb;Pwd=ozekidb;";

    /// <summary>
    /// Opens a new connection for each statement and runs it as a non-query. Each name and value
    /// tuple becomes a command parameter, so values are bound rather than pasted into the SQL text.
    /// </summary>
    static void Sql(string sql, params (string, object)[] values)
    {
        using var con = new MySqlConnection(ConnectionString);
        con.Open();
        using var cmd = new MySqlCommand(sql, con);
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void AutoreplyDatabaseAnswersAKeywordWithTheRowsItsQueryGives()
    {
        // Dropping and recreating the table means every run starts with exactly the one row
        // inserted below.
        Sql("DROP TABLE IF EXISTS autoreplyprices");
        Sql("CREATE TABLE autoreplyprices (item varchar(20), price varchar(20))");
        Sql("INSERT INTO autoreplyprices VALUES (@i, @p)", ("@i", "apple"), ("@p", "120 HUF"));
        var db = new OzC_Database_MySQL { Name = "autoreplydb" };
        db.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL
            { Server = "127.0.0.1", Port = 3306, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };
        var autoreply = new OzC_UserAutoreplyDatabase { Name = "autoreplysql" };
        // Rules are separated by a blank line, and each rule is a header line followed by its
        // SELECT. For "price apple" the first rule must give "Price of apple: 120 HUF", so $2
        // takes the second word. The second rule's pattern matches any other text.
        autoreply.ConfigOfImpl.SQLReplyScript =
            "k^PRICE$\nSELECT '$sender', CONCAT('Price of ', item, ': ', price) FROM autoreplyprices WHERE item='$2'\n\n" +
            "n.*\nSELECT '$sender', 'Send PRICE and an item'\n";
        var phone = RouteThrough(autoreply);
        OzConnectionManager.Instance.Add(db);
        db.Start();
        // The form's database box gives the chosen connection itself to the config.
        Assert.True(new OzGPC_ComboBoxDatabase().TryParse(null, null, db.ID, out object chosen));
        autoreply.ConfigOfImpl.DatabaseConnection = (OzC_Database)chosen;
        // Reconnecting makes the autoreply connection start again with the database that has just
        // been set.
        autoreply.Disconnect();
        autoreply.Connect();
        try
        {
            WaitFor(() => autoreply.ConnectionState == OzConnectionState.Connected);
            Send(phone, "price apple");
            WaitFor(() => phone.Got.Count > 0, 30);
            Assert.Equal("Price of apple: 120 HUF", phone.Got[0].Text);
            Assert.Equal("+36209999999", phone.Got[0].ToAddress);
        }
        finally
        {
            autoreply.Disconnect();
            db.Disconnect();
        }
    }

    /// <summary>
    /// A matched rule with no STOP ends at the next rule's header; that header is a rule, not a
    /// reply, even when its pattern has a space.
    /// </summary>
    [Fact]
    public void AutoreplyRuleEndsAtTheNextHeaderWithoutTakingItAsAReply()
    {
        var autoreply = new OzC_AutoReply { Name = "autoreplyscript" };
        // The private script field and parser are used directly, with no routing involved. The
        // parser's second argument is an out list of recipient and text pairs, read back from
        // args[1].
        typeof(OzC_AutoReply).GetField("autoReplyScript", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(autoreply, "m^hello\nSENDER Hi there\nm^price list\nSENDER Prices: MSG\nSTOP");
        var args = new object[] { new OzMessage(null, "+36209999999", null, "+36201111111", "hello"), null };
        typeof(OzC_AutoReply).GetMethod("parseAutoReplyScript", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(autoreply, args);

        // For "hello" only the first rule matches and gives one pair. The header "m^price list"
        // ends that rule and does not become a second reply.
        var reply = Assert.Single((List<KeyValuePair<string, string>>)args[1]);
        Assert.Equal(new KeyValuePair<string, string>("+36209999999", "Hi there"), reply);
    }

    [Fact]
    public void MtnCameroonConnectionSendsTheMessageWithSendSmsToTheParlayXOperator()
    {
        // The stand-in logs each request it takes on the console.
        var log = new StringWriter();
        // The operator server logs to the console, so output goes to a synchronized writer that
        // its threads can share. The original writer is restored in finally.
        var console = Console.Out;
        Console.SetOut(TextWriter.Synchronized(log));
        // Binding to port 0 lets the system pick a free port, which is read and released for the
        // operator server to use.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var op = new ParlayXOperator.ParlayXOperatorServer("http://127.0.0.1:" + port + "/", "sp1", "pw1", null, null, null);
        op.Start();
        var mtn = new OzC_DriverMtnCameroon { Name = "mtn" };
        mtn.ConfigOfImpl.SendSMSURL = "http://127.0.0.1:" + port + "/SendSmsService/services/SendSms/";
        mtn.ConfigOfImpl.SMSNotificationServiceURL = "http://127.0.0.1:" + port + "/SmsNotificationManagerService/services/SmsNotificationManager/";
        mtn.ConfigOfImpl.SPID = "sp1";
        mtn.ConfigOfImpl.SPPassword = "pw1";
        var phone = RouteThrough(mtn);
        try
        {
            Send(phone, "Hello Yaounde");
            // Submitted counts the send requests the operator has taken. The log line then shows
            // the recipient with its tel: prefix and the quoted text.
            WaitFor(() => op.Submitted == 1, 30);
            Assert.Contains("sendSms 1001 to tel:+36201111111 \"Hello Yaounde\"", log.ToString());
        }
        finally
        {
            Console.SetOut(console);
            mtn.Disconnect();
        }
    }

    /// <summary>
    /// Each call builds a new protocol instance with a fresh client config, so calls share no
    /// state.
    /// </summary>
    static OzP_OrionTelekom Orion() =>
        new OzP_OrionTelekom(new OzConf_P_OrionTelekomClient { Username = "user", Password = "secret", HttpsClient = new OzConf_HttpsClient(), Proxy = new OzConf_Proxy() });

    /// <summary>
    /// Orion Telekom's host is fixed in its code: its answer parser is fed answers of the
    /// provider's shape.
    /// </summary>
    [Fact]
    public void OrionTelekomReadsTheMessageIdOfItsProvidersAnswerAndTellsItsErrors()
    {
        // processResponseSend is private. Its third argument is an out string holding the message
        // ID on success or the error text on failure.
        var parse = typeof(OzP_OrionTelekom).GetMethod("processResponseSend", BindingFlags.NonPublic | BindingFlags.Instance);
        (OzProcResult, string) Answer(HttpStatusCode status, string body)
        {
            var args = new object[] { new OzMessageDeliveryTask(new OzMessage()), new OzHttpDownloadParams { ResponseStatusCode = status, ResponseString = body }, null };
            var result = (OzProcResult)parse.Invoke(Orion(), args);
            return (result, (string)args[2]);
        }

        // A 200 answer yields the id from the first "ok" entry. A 402 gives the credit error. A
        // 400 gives a message that includes the body's reason and the status code.
        Assert.Equal((OzProcResult.Success, "4711"), Answer(HttpStatusCode.OK, "{\"ok\":[{\"id\":\"4711\"}]}"));
        Assert.Equal((OzProcResult.Error, "Client does not have enough credits for sending messages."), Answer(HttpStatusCode.PaymentRequired, ""));
        Assert.StartsWith("Unexpected error occurred. Phone number is blacklisted. HTTP status code: 400", Answer(HttpStatusCode.BadRequest, "Blacklisted number").Item2);
    }

    [Fact]
    public void OrionTelekomTurnsItsDeliveryCallbackIntoADeliveryReport()
    {
        var orion = Orion();
        OzMessage got = null;
        orion.OnDataReceived += (s, e) => got = e.PDU as OzMessage;
        // The callback's fields arrive as a dictionary. The out status is the HTTP status to
        // answer with, and the return value is the body.
        string answer = orion.ProcessRequestReceiveDeliveryReport(new Dictionary<string, string>
            { ["msg_id"] = "4711", ["status"] = "1", ["desc"] = "delivrd", ["provider"] = "a1/srb" }, out int status);
        Assert.Equal((200, "success"), (status, answer));
        WaitFor(() => got != null);
        var report = new OzDeliveryReport();
        // The report is rebuilt from a copy of the received message's tags. Status "1" maps to
        // Delivered, and the provider code is expanded to its name in the status message.
        report.FromTags(got.Tags.GetTagsCopy());
        Assert.Equal("4711", report.SubmitReference);
        Assert.Equal(OzDeliveryReport.DeliveryStatusType.Delivered, report.DeliveryStatus);
        Assert.Equal("Message is successfully delivered. (delivrd), Provider: A1 Srbija (a1/srb)", report.StatusMessage);

        // Without status and desc fields the callback is refused with 400.
        orion.ProcessRequestReceiveDeliveryReport(new Dictionary<string, string> { ["msg_id"] = "4711" }, out status);
        Assert.Equal(400, status);
    }

    [Fact]
    public void SmsSunriseSendsTheMessageWithSendSmsAndBasicAuthentication()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/SendSms/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        string request = null, authorization = null;
        // Serves exactly one request. It records the Authorization header and body, then answers
        // with a ParlayX sendSmsResponse envelope whose messageID the connection must take as its
        // submit reference.
        Task.Run(() =>
        {
            var c = listener.GetContext();
            authorization = c.Request.Headers["Authorization"];
            request = new StreamReader(c.Request.InputStream).ReadToEnd();
            byte[] answer = System.Text.Encoding.UTF8.GetBytes(ParlayXOperator.ParlayXOperatorServer.Envelope(
                "<ns1:sendSmsResponse xmlns:ns1=\"http://www.csapi.org/schema/parlayx/sms/send/v2_2/local\"><ns1:result><ns1:messageInfo>" +
                "<ns1:messageID>sr-1</ns1:messageID><ns1:submitResult>OK</ns1:submitResult><ns1:submitResultDesc>accepted</ns1:submitResultDesc>" +
                "</ns1:messageInfo></ns1:result></ns1:sendSmsResponse>"));
            c.Response.ContentType = "text/xml; charset=utf-8";
            c.Response.OutputStream.Write(answer, 0, answer.Length);
            c.Response.Close();
        });
        var sunrise = new OzC_SMSSunrise { Name = "sunrise" };
        sunrise.ConfigOfSunrise.username = "sruser";
        sunrise.ConfigOfSunrise.password = "srpw";
        sunrise.ConfigOfSunrise.submitURL = url;
        var phone = RouteThrough(sunrise);
        // The ampersand checks XML escaping of the text. The recipient's leading plus is expected
        // to be dropped in the request.
        OzMessage message = new OzMessage(phone.ID, "+41791234567", null, "+41797654321", "Grüezi & Co");
        phone.Msg.Out(new OzMessageDeliveryTask(message));
        WaitFor(() => message.SubmitReport != null, 30);
        // Basic authentication carries the Base64 of "username:password" in UTF-8.
        Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("sruser:srpw")), authorization);
        Assert.Contains(">41797654321</addresses>", request);
        Assert.Contains(">Grüezi &amp; Co</message>", request);
        Assert.Equal("sr-1", message.SubmitReport.SubmitReference);
        sunrise.Disconnect();
    }

    [Fact]
    public void HttpServerConnectionListensOnABaseUrlWithAPath()
    {
        var server = new OzC_HTTPServer { Name = "httpserverpath" };
        // The "+" host in the prefix means every host name, and the base URL has a path.
        server.ConfigOfImpl.BaseURL = "http://+:9471/sms/";
        server.Connect();
        try
        {
            // The test first waits for the connection to leave Connecting. A failed start then
            // shows as a wrong state instead of a timeout, and the GET checks that the path is
            // served.
            WaitFor(() => server.ConnectionState != OzConnectionState.Connecting);
            Assert.Equal(OzConnectionState.Connected, server.ConnectionState);
            using var http = new HttpClient();
            Assert.Equal(HttpStatusCode.OK, http.GetAsync("http://127.0.0.1:9471/sms/").Result.StatusCode);
        }
        finally
        {
            server.Disconnect();
        }
    }
}
