/*
 * Walks the Control Panel's nested type selectors as a browser would to add a MySQL database
 * connection. It then checks both the connection list and the file the server writes for it. Every
 * click posts to the Home page with mode=AjaxUpdate. Choice searches the concatenated Update HTML
 * of each reply for the next entry's id. The stored file is removed in a finally block whether or
 * not the assertions pass.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The Control Panel's connection list used as a browser does (see ControlPanelUsersTests): the
/// admin adds a MySQL database connection (MariaDB, database ozekidb that .ci/run creates).
/// </summary>
[Collection("Server")]
public class DatabaseConnectionTests
{
    private const string Home = "Control+Panel/?a=Home";
    private readonly ServerFixture _server;

    public DatabaseConnectionTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminAddsAMySqlDatabaseConnectionThroughTheTypeSelectorsAndItsForm()
    {
        // A GUID suffix keeps the name, and so the stored file's name, unique per run.
        string name = "db" + Guid.NewGuid().ToString("N")[..6];
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        string page = await (await _server.GetAsync(Home, admin)).Content.ReadAsStringAsync();
        string create = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>Create new Connection<").Groups[1].Value;

        // Connection types, the application kinds (several, so not folded into the first list), then
        // database kinds (SQL messaging or database), then the server type.
        string shown = string.Concat(Updates(await Ajax(admin, new() { ["id"] = create, ["ca"] = "OnClick" })));
        // "Database connection" appears twice because two successive selector levels offer that
        // label. In each reply, Choice returns the first entry whose text contains it.
        foreach (string kind in new[] { "Application", "Database connection", "Database connection" })
            shown = string.Concat(Updates(await Ajax(admin, new() { ["id"] = Choice(shown, kind), ["ca"] = "OnClick" })));
        // The server types of folder 110 stand beside 119's.
        Assert.Contains("SQL Anywhere Database", Regex.Replace(shown, "<[^>]+>", " "));
        // The click on the server type returns the connection form itself.
        shown = string.Concat(Updates(await Ajax(admin, new() { ["id"] = Choice(shown, "MySQL Database"), ["ca"] = "OnClick" })));

        // The Ok button's id is read from the form in the last reply.
        string ok = Regex.Match(shown, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        await Ajax(admin, new()
        {
            ["id"] = ok, ["ca"] = "OnClick", ["Name"] = name, ["ConnectionDetailsServer"] = "127.0.0.1", ["ConnectionDetailsPort"] = "3306",
            ["ConnectionDetailsDatabase"] = "ozekidb", ["ConnectionDetailsUserID"] = "ozekidb", ["ConnectionDetailsPassword"] = "ozekidb", ["DBCommandTimeout"] = "30",
        });

        Assert.Contains(">" + name + "<", await (await _server.GetAsync(Home, admin)).Content.ReadAsStringAsync());
        // The server stores the connection under a fixed data folder as "C__" + name +
        // "@localhost". The check therefore needs that folder on the machine running the tests.
        string file = Path.Combine("/var/lib/ozeki/Data/Communication/Connections", "C__" + name + "@localhost");
        try
        {
            string stored = File.ReadAllText(file);
            Assert.Contains("OzC_Database_MySQL", stored);
            // The connection string is matched as a substring, and the password is not part of the
            // checked text.
            Assert.Contains("Server=127.0.0.1; Port=3306; Database=ozekidb; Uid=ozekidb;", stored);
        }
        finally
        {
            // Deleting in finally removes the file even when an assertion above fails.
            File.Delete(file);
        }
    }

    /// <summary>
    /// The clickable entry of a type selector whose text holds the kind's name.
    /// </summary>
    private static string Choice(string html, string kind)
    {
        // Each clickable entry spans from its own id to the next entry's start, or to the end of
        // the HTML. With entries at 10 and 80, the first is tested on html[10..80]. Since Contains
        // matches substrings, the first entry whose text includes the kind wins. The method
        // returns null when none does.
        var entries = Regex.Matches(html, "id=\"(gpc\\d+)\"[^>]*onclick").ToList();
        for (int i = 0; i < entries.Count; i++)
        {
            int end = i + 1 < entries.Count ? entries[i + 1].Index : html.Length;
            if (Regex.Replace(html[entries[i].Index..end], "<[^>]+>", " ").Contains(kind))
                return entries[i].Groups[1].Value;
        }
        return null;
    }

    private static async Task<string> Ajax(HttpClient browser, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        // Returns the raw JSON reply and leaves filtering by item type to Updates.
        var response = await browser.PostAsync(ServerFixture.Url + Home, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Keeps only the data strings of items whose type is "Update".
    /// </summary>
    private static IEnumerable<string> Updates(string reply) =>
        JsonDocument.Parse(reply).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString());
}
