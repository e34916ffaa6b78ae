/*
 * Works the Address Book and Scheduler apps over HTTP as the admin, then checks their results on
 * disk: a book's contact files, an exported CSV and the scheduler's connection log. Each click is
 * found by its generated gpc id in a page or in an earlier AJAX reply's Update data, and posted as
 * a mode=AjaxUpdate form. Names carry a random suffix, and each test ends with Forget, which
 * deletes the stored items, folders and exports that hold the name.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The Address Book and Scheduler apps used as a browser does (see ControlPanelUsersTests): pages,
/// then mode=AjaxUpdate requests naming the clicked component with the form's fields.
/// </summary>
[Collection("Server")]
public class AddressBookAndSchedulerTests
{
    private const string DataDir = "/var/lib/ozeki/Data";
    private const string Home = "Address+Book/?a=Home";
    private readonly ServerFixture _server;

    public AddressBookAndSchedulerTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminCreatesABookWithTwoContactsThatAreStoredWithTheirNumbers()
    {
        string book = "VIP" + Guid.NewGuid().ToString("N")[..6];
        using HttpClient admin = await LoggedIn();

        string details = await CreateBookWithContacts(admin, book, ("Alice", "+36201111111"), ("Bob", "+36202222222"));

        string page = await Page(admin, details);
        Assert.Contains(">Alice<", page);
        Assert.Contains(">+36202222222<", page);
        // The book's contacts are in its own folder, where a restart reads them from (beside
        // the file that keeps their order).
        string id = Regex.Match(details, "id=([0-9a-f-]+)").Groups[1].Value;
        // The book's folder is the one directory anywhere under AppData named by its id, and
        // Single fails if there are none or several. Leaving out the Order_ file leaves one file
        // per contact.
        string[] stored = Directory.GetFiles(Directory.GetDirectories(Path.Combine(DataDir, "AppData"), id, SearchOption.AllDirectories).Single())
            .Where(f => !Path.GetFileName(f).StartsWith("Order_")).Select(File.ReadAllText).ToArray();
        Assert.Equal(2, stored.Length);
        // The name is stored as plain text while the number is base64-encoded, so Details decodes
        // it first.
        Assert.Contains(stored, s => s.Contains("Alice") && Details(s).Contains("+36201111111"));
        Assert.Contains(stored, s => s.Contains("Bob") && Details(s).Contains("+36202222222"));
        Forget(book);
    }

    [Fact]
    public async Task TheExportPageWritesTheBookAsCsv()
    {
        string book = "CSV" + Guid.NewGuid().ToString("N")[..6];
        using HttpClient admin = await LoggedIn();
        await CreateBookWithContacts(admin, book, ("Carol", "+36203333333"));

        const string export = "Address+Book/?a=Export";
        string page = await Page(admin, export);
        string[] combos = Regex.Matches(page, "<select id=\"(gpc\\d+)\"").Select(m => m.Groups[1].Value).ToArray();
        string bookValue = Regex.Match(page, "<option id=\"gpc\\d+\" value=\"([^\"]+)\"[^>]*>" + book + "<").Groups[1].Value;
        // The first combo selects the book by its option value and the second the format; each
        // choice is an OnChange before Export is clicked.
        await Ajax(admin, export, new() { ["id"] = combos[0], ["ca"] = "OnChange", ["value"] = bookValue });
        await Ajax(admin, export, new() { ["id"] = combos[1], ["ca"] = "OnChange", ["value"] = "4" }); // CSV
        await Ajax(admin, export, new() { ["id"] = Button(page, "Export"), ["ca"] = "OnClick" });

        string file = null;
        // The file may appear after the click returns, so the page is reloaded every 250 ms, up to
        // 40 times (10 seconds), until it links the book's CSV. An unmatched link gives an empty
        // group, which is turned into null to keep polling.
        for (int i = 0; i < 40 && file == null; i++)
        {
            await Task.Delay(250);
            file = Regex.Match(await Page(admin, export), "href=\"/Exported/(" + book + "_[^\"]+\\.csv)\"").Groups[1].Value;
            if (file == "") file = null;
        }
        Assert.NotNull(file);
        string[] lines = File.ReadAllLines(Path.Combine(DataDir, "Exported", file));
        // A leading byte order mark is trimmed before the header is compared; the contact's row
        // starts with its id and ends with an empty email.
        Assert.Equal("Id,Name,Phone,Email", lines[0].TrimStart('\uFEFF'));
        Assert.EndsWith(",Carol,+36203333333,", lines[1]);
        Forget(book);
    }

    [Fact]
    public async Task ARepeatedTaskFiresInTheNextMinuteAndHandsItsMessageOn()
    {
        string name = "ping" + Guid.NewGuid().ToString("N")[..6];
        using HttpClient admin = await LoggedIn();
        const string scheduler = "Scheduler/?a=Home";
        string page = await Page(admin, scheduler);
        // Of the Update entries in the reply, exactly one holds the task form.
        string form = Updates(await Ajax(admin, scheduler, new() { ["id"] = Button(page, "Create new Repeated Task"), ["ca"] = "OnClick" })).Single(d => d.Contains("name=\"Task name\""));
        // Every minute: the Minutes list's "Select all" box, the box before its minute 0.
        string selectAll = Regex.Matches(form[..form.IndexOf("type=\"checkbox\" name=\"0\"")], "<input id=\"(gpc\\d+)\" type=\"checkbox\"").Last().Groups[1].Value;
        await Ajax(admin, scheduler, new() { ["id"] = selectAll, ["ca"] = "OnChange", ["checked"] = "true" });
        // Ok posts the task's name, the connection its message goes to and the text.
        await Ajax(admin, scheduler, new() { ["id"] = Ok(form), ["ca"] = "OnClick", ["Task name"] = name, ["To connection"] = "admin@localhost", ["Message text"] = "ping" });

        string log = Path.Combine(DataDir, "Logs", "Connections", "Scheduler.txt");
        bool fired = false;
        // A task set for every minute fires in the next minute, so up to 130 one-second checks
        // cover more than two minutes. The log line names the task, the connection and the text.
        for (int i = 0; i < 130 && !fired; i++)
        {
            await Task.Delay(1000);
            fired = File.Exists(log) && File.ReadAllText(log).Contains(name + "; admin@localhost -> ping");
        }
        Assert.True(fired);
        string grid = await Page(admin, scheduler);
        // The task's grid row must show its name, its connection and a time in the year.month.day
        // hour:minute form.
        Assert.Matches(">" + name + "<.*?>admin@localhost<.*?>\\d{4}\\.\\d{2}\\.\\d{2} \\d{2}:\\d{2}<", grid);
        Forget(name);
    }

    /// <summary>
    /// Creates a standard address book on the Home page (its quick-create entry) and adds the
    /// contacts on its details page; returns the details page's address.
    /// </summary>
    private async Task<string> CreateBookWithContacts(HttpClient admin, string book, params (string Name, string Phone)[] contacts)
    {
        string home = await Page(admin, Home);
        // The quick-create entry is the last clickable div before the "Address book" label on the
        // Home page.
        string quick = Regex.Matches(home[..home.IndexOf(">Address book</label>")], "<div id=\"(gpc\\d+)\"[^>]*onclick=").Last().Groups[1].Value;
        // Of the reply's Update entries, the single one with a Name field is the new book's form.
        string form = Updates(await Ajax(admin, Home, new() { ["id"] = quick, ["ca"] = "OnClick" })).Single(d => d.Contains("name=\"Name\""));
        await Ajax(admin, Home, new() { ["id"] = Ok(form), ["ca"] = "OnClick", ["Name"] = book });

        home = await Page(admin, Home);
        string details = Regex.Match(home[home.IndexOf(">" + book + "<")..], "window\\.location\\.href='/[^/]+/([^']+)'").Groups[1].Value
            .Replace("\\u0026", "&");
        details = "Address+Book/" + details;
        // The details page is reloaded for every contact, and its Create new Contact button opens
        // the form with a Phone field.
        foreach (var (name, phone) in contacts)
        {
            string page = await Page(admin, details);
            form = Updates(await Ajax(admin, details, new() { ["id"] = Button(page, "Create new Contact"), ["ca"] = "OnClick" })).Single(d => d.Contains("name=\"Phone\""));
            await Ajax(admin, details, new() { ["id"] = Ok(form), ["ca"] = "OnClick", ["Name"] = name, ["Phone"] = phone, ["Email"] = "" });
        }
        return details;
    }

    /// <summary>
    /// A stored contact keeps each of its details as a serialized item of its own (base64).
    /// </summary>
    private static string Details(string storedContact) =>
        string.Concat(Regex.Matches(storedContact, "base64Binary&gt;([A-Za-z0-9+/=]+)&lt;")
            .Select(m => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value))));

    /// <summary>
    /// The program keeps what a test made in the shared data folder; its stored files (the item,
    /// a book's contact folder, exports) are removed so that later starts do not load them.
    /// </summary>
    private static void Forget(string name)
    {
        // The matching files are collected with ToList before any is deleted, so deleting files
        // and folders does not disturb the enumeration.
        foreach (string file in Directory.GetFiles(Path.Combine(DataDir, "AppData"), "*", SearchOption.AllDirectories)
            .Where(f => File.ReadAllText(f).Contains(name)).ToList())
        {
            // A listed file can be gone already when an earlier match's id folder held it.
            if (!File.Exists(file)) continue;
            // The item's id is read from its escaped XML, and every folder named by that id is
            // deleted with its contents. A file without an id deletes no folder.
            string id = Regex.Match(File.ReadAllText(file), "&lt;Id&gt;([0-9a-f-]+)&lt;").Groups[1].Value;
            File.Delete(file);
            foreach (string folder in id == "" ? new string[0] : Directory.GetDirectories(Path.Combine(DataDir, "AppData"), id, SearchOption.AllDirectories))
                Directory.Delete(folder, true);
        }
        // Exports are named after the item followed by an underscore.
        foreach (string export in Directory.GetFiles(Path.Combine(DataDir, "Exported"), name + "_*"))
            File.Delete(export);
    }

    private async Task<HttpClient> LoggedIn()
    {
        HttpClient browser = ServerFixture.NewBrowser();
        // The home page is fetched before the login form is posted, as a browser would load it
        // first.
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        return browser;
    }

    private async Task<string> Page(HttpClient browser, string query) =>
        await (await _server.GetAsync(query, browser)).Content.ReadAsStringAsync();

    /// <summary>
    /// Matches only a button whose label follows its opening tag directly, unlike the nested-tag
    /// pattern in AIAppTests.
    /// </summary>
    private static string Button(string html, string label) =>
        Regex.Match(html, "<button id=\"(gpc\\d+)\"[^>]*>" + label + "<").Groups[1].Value;

    private static string Ok(string form) =>
        Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;

    /// <summary>
    /// Returns the raw JSON reply; Updates picks the HTML out of it when a test needs it.
    /// </summary>
    private static async Task<string> Ajax(HttpClient browser, string query, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + query, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Each Update entry's data stays a separate HTML fragment, so a test can pick the one holding
    /// a given field.
    /// </summary>
    private static IEnumerable<string> Updates(string reply) =>
        JsonDocument.Parse(reply).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString());
}
