/*
 * Logs the admin in with a fresh cookie-keeping client, opens the Cluster app's Computers page by
 * its path, and checks that the Port field and its help text are rendered.
 */
using Xunit;

namespace Server.Tests;

/// <summary>
/// The Cluster app as the admin opens it from the installed apps.
/// </summary>
[Collection("Server")]
public class ClusterAppTests
{
    private readonly ServerFixture _server;

    public ClusterAppTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task TheClusterAppOpensItsComputersPage()
    {
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });

        // The page is requested directly by app path and action, with no AJAX clicks.
        string html = await (await _server.GetAsync("Cluster/?a=Computers", admin)).Content.ReadAsStringAsync();

        Assert.Contains("the port its cluster service listens on", html);
        Assert.Contains(">Port<", html);
    }
}
