using Xunit;

namespace Server.Tests;

/// <summary>
/// The chat server part (173, 171, 072) in the running program: the guest availability page, the
/// conversation synchronizer's endpoint and the Chat Server app.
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
        string page = await (await _server.GetAsync("?a=available&chatuser=admin@localhost", guest)).Content.ReadAsStringAsync();
        Assert.Matches(@"<body>\s*(Connected|Disconnected)\s*</body>", page);
    }

    [Fact]
    public async Task AnEmptyConversationSyncRequestGetsNotFound()
    {
        await _server.GetAsync("");
        using HttpClient client = ServerFixture.NewBrowser();
        var response = await client.PostAsync(ServerFixture.Url + "convsync", new ByteArrayContent(Array.Empty<byte>()));
        Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task TheAdminOpensTheChatServerApp()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        Assert.Contains("Chat Server", await (await _server.GetAsync("", browser)).Content.ReadAsStringAsync());

        var response = await _server.GetAsync("Chat%20Server/?a=Home", browser);
        string home = await response.Content.ReadAsStringAsync();
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Domains", home);
        Assert.DoesNotContain("name=\"Password\"", home);
    }
}
