/*
 * Drives the Control Panel's connection list over plain HTTP. The admin logs in with a
 * cookie-keeping client, opens the Create new Connection selector, steps into the Application
 * kinds and submits the Application Starter form. Each click is a form POST to the same
 * connections URL with mode=AjaxUpdate. The reply is a JSON array whose Update items carry HTML,
 * and the gpc ids read from that HTML name the component to click next, so every step depends on
 * the reply before it.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The Control Panel's connection list used as a browser does (see ControlPanelUsersTests): the
/// application connections are offered under "Application" and get their forms.
/// </summary>
[Collection("Server")]
public class ApplicationConnectionTests
{
    /// <summary>
    /// The panel is chosen by query string, so one URL serves both the page GET and every AJAX
    /// POST.
    /// </summary>
    private const string ConnectionsPage = "Control+Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Connections";
    private readonly ServerFixture _server;

    public ApplicationConnectionTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminPicksAnApplicationConnectionKindAndAddsAnAppStarter()
    {
        HttpClient admin = ServerFixture.NewBrowser();
        // The home page is fetched before the login post, as a browser would, so the client
        // already holds the server's cookies when it sends the credentials.
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        string page = await (await _server.GetAsync(ConnectionsPage, admin)).Content.ReadAsStringAsync();
        // Groups[1] yields an empty string if no button matches, so a missing button shows up only
        // in the next call.
        string create = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>Create new Connection<").Groups[1].Value;

        // The first click returns the top-level kinds, and the id listed under "Application" opens
        // the second selector.
        var kinds = Kinds(await Ajax(admin, new() { ["id"] = create, ["ca"] = "OnClick" }));
        var applications = Kinds(await Ajax(admin, new() { ["id"] = kinds["Application"], ["ca"] = "OnClick" }));
        // Assert.Subset requires only these six labels, so other application kinds may appear
        // beside them.
        Assert.Subset(applications.Keys.ToHashSet(), new HashSet<string> { "Text files", "FTP", "Modem GPS", "Application Starter", "PHP", "Autoreply database" });

        string form = await Ajax(admin, new() { ["id"] = applications["Application Starter"], ["ca"] = "OnClick" });
        // A six-hex-digit GUID suffix keeps the name unique across runs, so the final Contains
        // cannot match a connection left by an earlier run.
        string name = "appstarter" + Guid.NewGuid().ToString("N")[..6];
        // The keys besides id and ca are the form's input names, and the Ok button's id comes from
        // the reply to the Application Starter click.
        var fields = new Dictionary<string, string>
        {
            ["id"] = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value,
            ["ca"] = "OnClick",
            ["Name"] = name,
            ["ConfigAppPath"] = "/bin/echo got $messagetext",
            ["ConfigOperationMode"] = "0",
            ["ConfigReadStandardOutput"] = "on",
        };
        await Ajax(admin, fields);

        // A fresh GET of the list proves the connection was stored and not only echoed in the AJAX
        // reply.
        Assert.Contains(name, await (await _server.GetAsync(ConnectionsPage, admin)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The kinds a type selector in the reply offers, by label, with the id to click.
    /// </summary>
    private static Dictionary<string, string> Kinds(string html) =>
        Regex.Matches(html, "<div id=\"(gpc\\d+)\"[^>]*TypeSelectorItem[^>]*>(?:(?!</div>).)*?<label[^>]*>([^<]+)</label>")
            .ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value);

    /// <summary>
    /// Adds the mode and tab fields to the caller's dictionary, requires a 200, and joins only the
    /// Update items' data. For example, a reply with items Update "&lt;a&gt;", Execute "x()" and
    /// Update "&lt;b&gt;" gives "&lt;a&gt;&lt;b&gt;".
    /// </summary>
    private static async Task<string> Ajax(HttpClient browser, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + ConnectionsPage, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return string.Join("", JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString()));
    }
}
