/*
 * Checks the chat server side of the running program from outside. A guest asks a user's
 * availability without logging in, an empty POST goes to convsync, the admin opens the Chat Server
 * app, and a Chat echo installed from the Services page answers a typed hello. The echo test
 * chains AJAX clicks, each reply yielding the gpc id of the next control. It then polls the
 * installed service's page until the echo's bubble appears.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The chat server part (173, 171, 072) in the running program: the guest availability page, the
/// conversation synchronizer's endpoint, the Chat Server app and its chat echo.
/// </summary>
[Collection("Server")]
public class ChatServerAppTests
{
    private readonly ServerFixture _server;

    public ChatServerAppTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AGuestAsksAUsersAvailabilityWithoutLogin()
    {
        using HttpClient guest = ServerFixture.NewBrowser();
        // The guest client never logs in, so this checks that the availability query needs no
        // session.
        string page = await (await _server.GetAsync("?a=available&chatuser=admin@localhost", guest)).Content.ReadAsStringAsync();
        // Either state passes, because only the page's shape is checked and not whether the user
        // is online.
        Assert.Matches(@"<body>\s*(Connected|Disconnected)\s*</body>", page);
    }

    [Fact]
    public async Task AnEmptyConversationSyncRequestGetsNotFound()
    {
        // A fixture GET runs first, so the server is answering before the bare client posts.
        await _server.GetAsync("");
        using HttpClient client = ServerFixture.NewBrowser();
        var response = await client.PostAsync(ServerFixture.Url + "convsync", new ByteArrayContent(Array.Empty<byte>()));
        // A zero-byte body to convsync must be answered with NotFound.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task TheAdminOpensTheChatServerApp()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        // The Chat Server app must be listed on the admin's home before its own page is opened.
        Assert.Contains("Chat Server", await (await _server.GetAsync("", browser)).Content.ReadAsStringAsync());

        var response = await _server.GetAsync("Chat%20Server/?a=Home", browser);
        string home = await response.Content.ReadAsStringAsync();
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Domains", home);
        // With no password input on the app's home, the session cookie was carried and no login
        // form was served in its place.
        Assert.DoesNotContain("name=\"Password\"", home);
    }

    [Fact]
    public async Task TheEchoInstalledOnTheServicesPageAnswersHelloOnItsChatTab()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        string page = "Chat%20Server/?a=Services", name = "echo" + Guid.NewGuid().ToString("N")[..6];
        string services = await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();
        // Index [2] takes the third Install control on the Services page, counting from zero. The
        // test therefore relies on the chat service's position among the page's Install controls.
        string chatService = Regex.Matches(services, "id=\"(gpc\\d+)\"[^>]*>(?:<[^>]+>)*Install")[2].Groups[1].Value;
        string list = await Ajax(browser, page, "id", chatService, "ca", "OnClick");
        // Singleline lets .*? cross lines from the "Chat echo" text to the first Install control
        // after it in the list reply.
        string form = await Ajax(browser, page, "id", Regex.Match(list, "Chat echo.*?id=\"(gpc\\d+)\"[^>]*>(?:<[^>]+>)*Install", RegexOptions.Singleline).Groups[1].Value, "ca", "OnClick");
        string ok = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        // The unique name is used both as the service's Name and as its Username.
        string installed = await Ajax(browser, page, "id", ok, "ca", "OnClick", "Name", name, "Username", name);

        // The install reply navigates by script, and its target is taken relative to the Chat
        // Server app's path.
        page = "Chat%20Server/" + Regex.Match(installed, "window.location.href = '([^']+)'").Groups[1].Value;
        string details = await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();
        // The id of the text box is the second argument that the page passes to ChatSendClick.
        string text = Regex.Match(details, "ChatSendClick\\(event, '([^']+)'\\)").Groups[1].Value;
        // An OnBlur carrying Text delivers "hello" the way the text box sends what was typed.
        string shown = await Ajax(browser, page, "id", text, "ca", "OnBlur", "Text", "hello");
        // Polls up to 20 times, 500 ms apart (about 10 s). The pattern needs "hello" after a
        // chatarrowleft with no chatbubble between them, so it must sit inside that bubble.
        for (int i = 0; i < 20 && !Regex.IsMatch(shown, "chatarrowleft(?:(?!chatbubble).)*hello", RegexOptions.Singleline); i++)
        {
            await Task.Delay(500);
            // A poll with no fields returns pending updates, and appending keeps a hello seen in
            // an earlier reply.
            shown += await Ajax(browser, page);
        }
        Assert.Matches(new Regex("chatarrowleft(?:(?!chatbubble).)*hello", RegexOptions.Singleline), shown);
    }

    /// <summary>
    /// A browser's AJAX request (a click, the Send button's text, or a poll without fields); returns
    /// what its updates and scripts carry.
    /// </summary>
    private static async Task<string> Ajax(HttpClient browser, string page, params string[] fields)
    {
        var form = new Dictionary<string, string> { ["mode"] = "AjaxUpdate", ["browsertabid"] = "T1" };
        // The fields come as name, value pairs: ("id", "gpc5", "ca", "OnClick") sets id=gpc5 and
        // ca=OnClick. An odd count throws on fields[i + 1].
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        string reply = await ServerFixture.PostFormAsync(browser, page, form);
        // Every item's data is kept, scripts as well as updates, and ToString also accepts data
        // that is not a string.
        return string.Join("\n", JsonDocument.Parse(reply).RootElement.EnumerateArray().Select(x => x.GetProperty("data").ToString()));
    }
}
