/*
 * Exercises the File Manager and Notepad apps on a private folder, and the program's exit on
 * SIGTERM. Each test logs in with its own cookie client, reads gpc ids out of the page HTML and
 * replays the AJAX requests a browser would send. It then checks the outcome on disk, polling
 * where the change may land after the reply. xUnit makes a new instance per test, so the
 * constructor and Dispose give each test a fresh folder tree and delete it afterwards. The SIGTERM
 * test stops the shared server process and starts it again for the tests that follow.
 */
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The File Manager and Notepad used as a browser does (page GET, then mode=AjaxUpdate requests
/// naming the clicked component), on files in a folder of their own; and the program's stop on
/// SIGTERM.
/// </summary>
[Collection("Server")]
public class FileManagerNotepadTests : IDisposable
{
    private readonly ServerFixture _server;
    // The folder the apps work in, inside a parent of its own, so that nothing else puts files
    // beside it; under the test's own folder, as the folder tree lists every folder beside each
    // one on the path (a crowded temp folder makes the page slow).
    private readonly string _parent = Path.Combine(AppContext.BaseDirectory, "fm-" + Guid.NewGuid().ToString("N")[..8]);
    /// <summary>
    /// Always the "folder" child of _parent, recomputed from it on each use.
    /// </summary>
    private string _dir => Path.Combine(_parent, "folder");

    public FileManagerNotepadTests(ServerFixture server)
    {
        _server = server;
        // CreateDirectory makes the missing _parent as well.
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        // The recursive delete removes whatever a test left in the folder or beside it, including
        // a file that escaped into _parent.
        Directory.Delete(_parent, true);
    }

    [Fact]
    public async Task RenamingAFileInTheGridRenamesItOnDisk()
    {
        File.WriteAllText(Path.Combine(_dir, "a.txt"), "a");
        var (browser, page, html) = await OpenFolder();

        await Rename(browser, page, html, "a.txt", "b");

        // The rename may reach the disk after the Ok reply, so the check is polled.
        Assert.True(await Eventually(() => File.Exists(Path.Combine(_dir, "b.txt")) && !File.Exists(Path.Combine(_dir, "a.txt"))));
    }

    [Fact]
    public async Task AnEmptyNameOrANameWithAFolderIsRefusedWithTheCodesMessage()
    {
        File.WriteAllText(Path.Combine(_dir, "a.txt"), "a");
        var (browser, page, html) = await OpenFolder();

        // Both refusals are sent from the same loaded page, and each must return the app's own
        // message.
        Assert.Contains("File name cannot be empty!", await Rename(browser, page, html, "a.txt", ""));
        Assert.Contains("A filename cannot contain", await Rename(browser, page, html, "a.txt", "../b"));

        // A fixed wait gives a late rename time to appear before the folder is required to hold
        // only a.txt. The check in _parent catches a "../b" that left the folder.
        await Task.Delay(1000);
        Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(_dir).Select(Path.GetFileName));
        Assert.False(File.Exists(Path.Combine(_parent, "b.txt")));
    }

    [Fact]
    public async Task AnUploadedFileLandsInTheFolderAndDownloadsBackByteEqual()
    {
        // The bytes cycle through i * 7 wrapped to a byte (i = 37 gives 259, stored as 3), so a
        // shifted or truncated copy would differ.
        byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        var (browser, page, html) = await OpenFolder();

        Assert.Equal(HttpStatusCode.OK, await Upload(browser, html, "up.bin", data));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(_dir, "up.bin")));

        // The listing shows the file once the folder's watcher has seen it.
        for (int i = 0; i < 20 && Row(html, "up.bin") == ""; i++)
        {
            // Up to 20 reloads, 500 ms apart (about 10 s). Row returns an empty string until the
            // listing holds the file's row.
            await Task.Delay(500);
            (browser, page, html) = await OpenFolder();
        }
        // The row is chosen through its context menu before the menu item is clicked, as Rename
        // does.
        await Ajax(browser, page, Row(html, "up.bin"), "ContextMenuSelect");
        string reply = await Ajax(browser, page, RowMenuItem(html, "Download"), "OnClick");
        // The download URL arrives as a script call. Trimming its leading slash avoids a doubled
        // slash after the base Url.
        string url = Regex.Match(reply, @"DownloadFileManagerFile\('([^']+)'\)").Groups[1].Value;
        Assert.Equal(data, await browser.GetByteArrayAsync(ServerFixture.Url + url.TrimStart('/')));
    }

    [Fact]
    public async Task AnUploadNamedOutsideTheFolderStaysInIt()
    {
        var (browser, _, html) = await OpenFolder();

        // The upload's status is not asserted, because only where the bytes end up matters.
        await Upload(browser, html, "../escape.bin", new byte[] { 1, 2, 3 });

        Assert.False(File.Exists(Path.Combine(_parent, "escape.bin")));
    }

    [Fact]
    public async Task NotepadSavesTheEditedTextIntoTheFile()
    {
        string file = Path.Combine(_dir, "n.txt");
        File.WriteAllText(file, "original");
        HttpClient browser = await LoggedIn();
        // Notepad opens the file named by "File__" plus the Base64 of its UTF-8 path.
        string page = "Notepad/?a=Home&File=File__" + Convert.ToBase64String(Encoding.UTF8.GetBytes(file));
        string html = await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();
        // The group captures the id prefix, and the editor's id is that prefix followed by
        // "Editor".
        string home = Regex.Match(html, "id='(gpc\\d+)Editor'").Groups[1].Value;
        Assert.Contains(">original</textarea>", html);

        // OnCodeDownload carries the edited text to the server before Save is clicked, so Save
        // writes the new text.
        await Ajax(browser, page, home + "Editor", "OnCodeDownload", new() { ["Text"] = "edited\nline 2" });
        // The File menu's Save, as its item's onclick sends it.
        string save = Regex.Match(html, "clientAction\\('(gpc\\d+)', 'dialog=Save'\\)").Groups[1].Value;
        string reply = await Ajax(browser, page, save, "OnClick", new() { ["dialog"] = "Save" });

        Assert.Contains("Successfully saved!", reply);
        // A byte comparison also confirms the "\n" line break is written unchanged.
        Assert.Equal(Encoding.UTF8.GetBytes("edited\nline 2"), File.ReadAllBytes(file));
    }

    // A component sent by an ajax answer brings its head files and then its load script, which
    // binds the editor's text area (CodeEditor.js) so that what is typed reaches the server.
    [Fact]
    public async Task AnEditorSentByAnAjaxAnswerComesWithItsScriptAndLoadScript()
    {
        string file = Path.Combine(_dir, "s.txt");
        File.WriteAllText(file, "text");
        HttpClient browser = await LoggedIn();
        string page = "Notepad/?a=Home&File=File__" + Convert.ToBase64String(Encoding.UTF8.GetBytes(file));
        string html = await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();
        string editor = Regex.Match(html, "id='(gpc\\d+Editor)'").Groups[1].Value;

        var fields = new Dictionary<string, string> { ["mode"] = "AjaxUpdate", ["browsertabid"] = "T1", ["id"] = editor };
        var response = await browser.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        var items = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray()
            .Select(x => (type: x.GetProperty("type").GetString(), id: x.GetProperty("id").GetString(), data: x.GetProperty("data").GetString())).ToList();

        // The element's Update must come first, then the Execute that loads CodeEditor.js, then
        // the load script calling initNotepadEditor on this editor. The failure message lists the
        // items' order.
        int update = items.FindIndex(x => x.type == "Update" && x.id == editor);
        int head = items.FindIndex(x => x.type == "Execute" && x.data.Contains("CodeEditor/Source/CodeEditor.js"));
        int load = items.FindIndex(x => x.type == "Execute" && x.data.StartsWith("initNotepadEditor('" + editor + "'"));
        Assert.True(update >= 0 && head > update && load > head, string.Join("\n", items.Select(x => x.type + " " + x.id)));
        // The script must also be served at the path the Execute item refers to.
        Assert.Contains("function initSolvaVexEditor", await browser.GetStringAsync(ServerFixture.Url + "CodeEditor/Source/CodeEditor.js"));
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    [Fact]
    public async Task SigtermStopsTheProgram()
    {
        await _server.GetAsync("");

        // Signal 15 is SIGTERM, and kill returns 0 when the signal was delivered.
        Assert.Equal(0, kill(_server.Process.Id, 15));

        try
        {
            // The program must exit on its own within 30 s.
            Assert.True(_server.Process.WaitForExit(30000));
        }
        finally
        {
            // The finally block always ends with a running server: it kills a process that is
            // still alive, waits for it and starts a new one for later tests.
            if (!_server.Process.HasExited) _server.Process.Kill(entireProcessTree: true);
            _server.Process.WaitForExit();
            _server.Start();
        }
    }

    private async Task<HttpClient> LoggedIn()
    {
        // Unlike NewBrowser, this client is built here with its own cookie container and a 60 s
        // timeout.
        HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(60) };
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        return browser;
    }

    private async Task<(HttpClient, string, string)> OpenFolder(HttpClient browser = null)
    {
        // A new logged-in client is made unless the caller passes one.
        browser ??= await LoggedIn();
        // The folder path goes into the query escaped, so its slashes survive as data.
        string page = "File%20Manager/?a=Home&folder=" + Uri.EscapeDataString(_dir);
        string html = await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();
        return (browser, page, html);
    }

    /// <summary>
    /// Rename from the row's context menu: select the row, click Rename, type the name, click Ok.
    /// Returns the Ok's reply.
    /// </summary>
    private static async Task<string> Rename(HttpClient browser, string page, string html, string file, string newName)
    {
        string rename = RowMenuItem(html, "Rename");
        // The dialog text starts at the first FileRenameDialog after the Rename item, so the text
        // box and Ok ids come from that dialog and not from an earlier one.
        string dialog = html.Substring(html.IndexOf("DialogWindow FileRenameDialog", html.IndexOf("id='" + rename + "'")));
        string textBox = Regex.Match(dialog, "<input id=\"(gpc\\d+)\" type=\"text\"").Groups[1].Value;
        string ok = Regex.Match(dialog, "<button id=\"(gpc\\d+)\"[^>]*>Ok</button>").Groups[1].Value;

        // The steps run in a browser's order: select the row, click Rename, leave the text box
        // with the name, click Ok.
        await Ajax(browser, page, Row(html, file), "ContextMenuSelect");
        await Ajax(browser, page, rename, "OnClick");
        await Ajax(browser, page, textBox, "OnBlur", new() { ["Text"] = newName });
        return await Ajax(browser, page, ok, "OnClick");
    }

    private static async Task<HttpStatusCode> Upload(HttpClient browser, string html, string fileName, byte[] data)
    {
        // The file input's id ends in "_input", and its prefix is the uploader's id that the
        // upload path takes.
        string uploader = Regex.Match(html, "<input id='(gpc\\d+)_input' type='file'[^>]*upload-prefix='/file_manager_upload/'").Groups[1].Value;
        var file = new ByteArrayContent(data);
        // The file name goes into Content-Disposition as given, so "../escape.bin" reaches the
        // server unchanged.
        file.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"" + fileName + "\"");
        var content = new MultipartFormDataContent { file };
        return (await browser.PostAsync(ServerFixture.Url + "file_manager_upload/" + uploader, content)).StatusCode;
    }

    /// <summary>
    /// The tempered token stops at &lt;/tr&gt;, so the label must sit in the same row as the
    /// matched id. An empty string means there is no such row.
    /// </summary>
    private static string Row(string html, string file) =>
        Regex.Match(html, "<tr id=\"(gpc\\d+)\"[^>]*>(?:(?!</tr>).)*?<label>" + Regex.Escape(file) + "</label>", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// An item of the grid rows' context menu (the last menu on the page with that item).
    /// </summary>
    private static string RowMenuItem(string html, string label) =>
        Regex.Matches(html, "<li id='(gpc\\d+)'[^>]*>(?:(?!</li>).)*?<label id=\"gpc\\d+\">" + label + "</label>", RegexOptions.Singleline).Last().Groups[1].Value;

    /// <summary>
    /// The caller's dictionary gets the mode, tab, id and action fields. All items' data is joined,
    /// scripts included, so a reply's download call can be found in it.
    /// </summary>
    private static async Task<string> Ajax(HttpClient browser, string page, string id, string ca, Dictionary<string, string> fields = null)
    {
        fields ??= new();
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        fields["id"] = id;
        fields["ca"] = ca;
        var response = await browser.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string reply = await response.Content.ReadAsStringAsync();
        return string.Join("\n", JsonDocument.Parse(reply).RootElement.EnumerateArray().Select(x => x.GetProperty("data").GetString()));
    }

    private static async Task<bool> Eventually(Func<bool> condition)
    {
        // Checks up to 50 times, 200 ms apart (about 10 s), then returns one last evaluation of
        // the condition.
        for (int i = 0; i < 50 && !condition(); i++) await Task.Delay(200);
        return condition();
    }
}
