/*
 * Drives the MCP server through real HTTP exchanges on loopback. Exchange starts a POST to /mcp,
 * takes the listener's context, hands it to the handler the test passes, and returns the status
 * and body. Call pairs Exchange with a fresh OzMcpServer that has only the send_sms tool, and
 * passes the user in directly, so no credentials are checked. The login test goes through
 * OzHttpRequestFilter_Mcp with network-user authentication instead.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The MCP server's rules: JSON-RPC requests reach their handlers by method name, errors carry the
/// JSON-RPC codes, only an authenticated MCP user gets in, and send_sms hands the message to the
/// user's messaging.
/// </summary>
[Collection("Connection manager")]
public class McpRulesTests
{
    /// <summary>
    /// xUnit builds this class anew for each test, so every test starts with an empty manager, and
    /// users added by McpUser exist only for that test.
    /// </summary>
    public McpRulesTests()
    {
        // A private, in-memory connection manager instead of the program's manager kept on disk.
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
    }

    /// <summary>
    /// Adds the user to the current connection manager, then starts and connects it.
    /// </summary>
    private static OzC_McpUser McpUser(string name, string password)
    {
        var user = new OzC_McpUser { Username = name, Password = password };
        OzConnectionManager.Instance.Add(user);
        user.Start();
        user.Connect();
        return user;
    }

    /// <summary>
    /// Sends one request to a listener on a free port and lets handle answer it as the program's
    /// web server would hand it over.
    /// </summary>
    private static async Task<(int status, string body)> Exchange(string json, string authorization, Func<IOzHttpListenerContext, Task> handle)
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        using var client = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{port}/mcp") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        if (authorization != null)
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        // The send is started before the context is awaited. If the handler writes no response,
        // the await below waits until HttpClient's timeout.
        Task<HttpResponseMessage> sending = client.SendAsync(request);
        await handle(new OzHttpListenerContextDotNet(await http.GetContextAsync()));
        HttpResponseMessage response = await sending;
        return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    private static Task<(int, string)> Call(string json, OzC user = null)
    {
        var server = new OzMcpServer { ServerInfo = new OzMcpImplementation { Name = "test", Version = "1" }, Instructions = null, LogSource = OzLogger.DefaultLogSource };
        // The tool's config is taken from a new McpUser that is never added to the manager.
        server.AddTool(new OzMcpServerTool_SendSms { Config = new OzC_McpUser().ConfigOfImpl });
        // No Authorization header is sent: user is handed to the server as the caller, and null
        // means there is no caller.
        return Exchange(json, null, c => server.HandleContextAsync(c, CancellationToken.None, user));
    }

    /// <summary>
    /// Reads the JSON-RPC error object out of a response body.
    /// </summary>
    private static JsonElement Error(string body) => JsonDocument.Parse(body).RootElement.GetProperty("error");

    [Fact]
    public async Task AnUnknownMethodGetsMethodNotFoundWithTheRequestsId()
    {
        (int status, string body) = await Call("""{"jsonrpc":"2.0","id":"a7","method":"resources/list"}""");

        // A JSON-RPC error still travels with HTTP 200. -32601 is JSON-RPC's method-not-found
        // code, and the request's string id must come back unchanged.
        Assert.Equal(200, status);
        Assert.Equal(-32601, Error(body).GetProperty("code").GetInt32());
        Assert.Equal("a7", JsonDocument.Parse(body).RootElement.GetProperty("id").GetString());
    }

    [Theory]
    [InlineData("""{"arguments":{}}""")]                  // no tool name: the params do not read
    [InlineData("""{"name":"no_such_tool"}""")]           // a tool the user does not have
    public async Task BadToolsCallParamsGetInvalidParams(string callParams)
    {
        (_, string body) = await Call("""{"jsonrpc":"2.0","id":1,"method":"tools/call","params":""" + callParams + "}");

        // -32602 is JSON-RPC's invalid-params code, expected both when params lack a tool name and
        // when the named tool is absent.
        Assert.Equal(-32602, Error(body).GetProperty("code").GetInt32());
    }

    [Fact]
    public async Task ABodyThatIsNoJsonRpcMessageIsAParseError()
    {
        (int status, string body) = await Call("""{"id":1,"method":"initialize"}""");

        // The body has no "jsonrpc":"2.0" member, so it is refused as a parse error, -32700, with
        // HTTP 400.
        Assert.Equal(400, status);
        Assert.Equal(-32700, Error(body).GetProperty("code").GetInt32());
    }

    [Fact]
    public async Task OnlyAnMcpUserWithItsPasswordGetsIn()
    {
        McpUser("mcpbob", "right");
        // The MCP server's own default: network user authentication.
        OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
        var auth = new OzConf_AuthProvider();
        auth.SetAuthProviderToNetworkUser();
        var filter = new OzHttpRequestFilter_Mcp(new OzConf_WebServer(), auth);
        string initialize = """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{}}""";
        string basic(string s) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        // A wrong password and an unknown user must both get 401. Only the registered name with
        // its own password reaches initialize.
        Assert.Equal(401, (await Exchange(initialize, basic("mcpbob:wrong"), c => filter.ProcessHttpRequestAsync(c, CancellationToken.None))).status);
        Assert.Equal(401, (await Exchange(initialize, basic("nobody:right"), c => filter.ProcessHttpRequestAsync(c, CancellationToken.None))).status);
        (int status, string body) = await Exchange(initialize, basic("mcpbob:right"), c => filter.ProcessHttpRequestAsync(c, CancellationToken.None));
        Assert.Equal(200, status);
        // A successful initialize answers with the protocol version the server speaks, inside
        // result.
        Assert.Equal("2025-11-25", JsonDocument.Parse(body).RootElement.GetProperty("result").GetProperty("protocolVersion").GetString());
    }

    [Fact]
    public async Task SendSmsHandsTheMessageToTheUsersMessaging()
    {
        OzC_McpUser sender = McpUser("mcpsender", "pw");
        OzC_McpUser recipient = McpUser("mcprecipient", "pw");

        (_, string body) = await Call("""{"jsonrpc":"2.0","id":1,"method":"tools/call","params":{"name":"send_sms","arguments":{"to_phone_number":"mcprecipient","sms_text":"Hello"}}}""", sender);

        // send_sms addresses the other MCP user by name in to_phone_number, and the reply's
        // structuredContent gives the message_id.
        string id = JsonDocument.Parse(body).RootElement.GetProperty("result").GetProperty("structuredContent").GetProperty("message_id").GetString();
        OzMessageDeliveryTask arrived = null;
        // Polls the recipient's incoming queue up to 50 times, sleeping 100 ms after each try, for
        // about 5 seconds in all.
        for (int i = 0; i < 50 && arrived == null; i++, Thread.Sleep(100))
            arrived = recipient.Msg.Qm.GetQueueByType(OzQType.In).Select().Query().FirstOrDefault();
        Assert.NotNull(arrived);
        // The id returned is the one the program logs ("Task ID: ...") and keys its queues with.
        Assert.Equal(id, arrived.ID);
        Assert.Equal("Hello", arrived.Message.Text);
    }

    [Fact]
    public async Task AnMcpServerReadBackFromItsStoreListensAgain()
    {
        OzFeatureBackground.Instance.Start();
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        var stored = new OzSrv_Mcp();
        stored.Conf_WebServer.HttpPort = port;
        stored.Conf_WebServer.HttpsPortEnabled = false;
        // Round-trips the service through the serializer, as reading it back from the store would,
        // so only the settings that survive serialization are in effect when it connects.
        var service = (OzSrv_Mcp)OzSerialize.Deserialize_Env_FromBytes(OzSerialize.Serialize_Env_ToBytes(stored), false, null, out _);

        service.Connect();
        // Waits up to about 5 seconds for the reloaded service to report Connected.
        for (int i = 0; i < 50 && service.ConnectionState != OzConnectionState.Connected; i++)
            await Task.Delay(100);
        try
        {
            Assert.Equal(OzConnectionState.Connected, service.ConnectionState);
        }
        finally
        {
            // Disconnecting in finally releases the port even when the assertion fails.
            service.Disconnect();
        }
    }
}
