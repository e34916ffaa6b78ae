/*
 * Sets up the MCP service through the admin's Control Panel forms, then acts as an MCP client.
 * With Basic credentials it sends JSON-RPC initialize, tools/list and a tools/call of send_sms. A
 * request without credentials must be refused. AddMcpServerAndUser runs before each client and
 * adds the server entry and a fresh user. SubmitNewForm posts a new-item form together with the
 * defaults the form itself shows. Rpc posts one request and returns its result member.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The MCP service as a client uses it: the admin adds the MCP server (Control Panel, Services) and
/// an MCP user (Control Panel, Connections) through their forms, then an MCP client talks JSON-RPC
/// to http://127.0.0.1:9529/mcp with the user's credentials.
/// </summary>
[Collection("Server")]
public class McpServerTests
{
    private const string Mcp = "http://127.0.0.1:9529/mcp";
    private readonly ServerFixture _server;

    public McpServerTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AnMcpUserInitializesListsTheToolsAndSendsAnSms()
    {
        // A unique user per run keeps the new connection from clashing with users added earlier.
        string user = "mcp" + Guid.NewGuid().ToString("N")[..6];
        await AddMcpServerAndUser(user, "Secret123");
        using var client = new HttpClient();
        // Basic credentials are the Base64 of "user:password" in UTF-8.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":Secret123")));

        JsonElement init = await Rpc(client, """{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-06-18","capabilities":{},"clientInfo":{"name":"test","version":"1"}}}""");
        // The server answers with its own protocol version, not the one the client asked for.
        Assert.Equal("2025-11-25", init.GetProperty("protocolVersion").GetString());
        Assert.Equal("ozekisms_mcp", init.GetProperty("serverInfo").GetProperty("name").GetString());

        JsonElement list = await Rpc(client, """{"jsonrpc":"2.0","id":2,"method":"tools/list"}""");
        // Exactly these two tools must be listed, in this order.
        Assert.Equal(["send_sms", "list_incomings"], list.GetProperty("tools").EnumerateArray().Select(t => t.GetProperty("name").GetString()));

        JsonElement sent = await Rpc(client, """{"jsonrpc":"2.0","id":3,"method":"tools/call","params":{"name":"send_sms","arguments":{"to_phone_number":"+36201234567","sms_text":"Hello from MCP"}}}""");
        JsonElement report = sent.GetProperty("structuredContent");
        Assert.Equal("Message accepted for delivery.", report.GetProperty("status_message").GetString());
        Assert.Equal("+36201234567", report.GetProperty("recipient").GetString());
        // The message id must parse as a GUID.
        Assert.True(Guid.TryParse(report.GetProperty("message_id").GetString(), out _));
    }

    [Fact]
    public async Task WithoutCredentialsTheMcpServerAnswers401()
    {
        // A server and user are still added, so the 401 comes from the missing Authorization
        // header and not from a missing service.
        await AddMcpServerAndUser("mcp" + Guid.NewGuid().ToString("N")[..6], "Secret123");
        using var client = new HttpClient();

        var response = await client.PostAsync(Mcp, new StringContent("""{"jsonrpc":"2.0","id":1,"method":"tools/list"}""", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    private static async Task<JsonElement> Rpc(HttpClient client, string json)
    {
        var response = await client.PostAsync(Mcp, new StringContent(json, Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // GetProperty throws when the reply has no result member, for example a JSON-RPC error
        // reply, and the test fails there.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result");
    }

    /// <summary>
    /// The admin opens each new-item form by its type (?type=) and clicks Ok: the MCP server once
    /// (it is a single-instance service), the user every time.
    /// </summary>
    private async Task AddMcpServerAndUser(string user, string password)
    {
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });

        // The type query parameter opens the new-item form directly, without clicking through type
        // selectors.
        await SubmitNewForm(admin, "Control+Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Services&type=OzSrv_Mcp", new() { ["Name"] = "MCP server" });
        await SubmitNewForm(admin, "Control+Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Connections&type=OzC_McpUser",
            new() { ["Name"] = user, ["Username"] = user, ["Password"] = password });
    }

    private async Task SubmitNewForm(HttpClient admin, string page, Dictionary<string, string> fields)
    {
        string html = await (await _server.GetAsync(page, admin)).Content.ReadAsStringAsync();
        // The Ok button's id comes from the form's HTML and becomes the clicked component.
        fields["id"] = Regex.Match(html, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        fields["ca"] = "OnClick";
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        // The form's own choices (network user authentication, start on startup) as it offers them.
        foreach (Match m in Regex.Matches(html, "<input [^>]*type=\"checkbox\" name=\"(Conf_[^\"]+|ConnectOnStartup)\"[^>]*checked"))
            fields.TryAdd(m.Groups[1].Value, "true");
        // For each Conf_ select, the value of the option marked selected is sent unless the caller
        // already set that field.
        foreach (Match m in Regex.Matches(html, "<select [^>]*name=\"(Conf_[^\"]+)\"[^>]*>.*?value=\"([^\"]*)\" selected", RegexOptions.Singleline))
            fields.TryAdd(m.Groups[1].Value, m.Groups[2].Value);
        var response = await admin.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        // Only the status is checked here. The MCP calls that follow show whether the server and
        // user were really added.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }
}
