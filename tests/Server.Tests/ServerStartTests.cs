using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Starts the program as the README does: the starter beside Server.dll boots it from the boot.ini
/// the build lays there, and the web server answers on its configured HTTP port.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public const string Url = "http://127.0.0.1:9513/";
    private Process _process;
    private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>The SMSC stand-in the SMS setup's SMPP client connection binds to.</summary>
    public SmppSmsc.SmppSmscServer Smsc { get; } = new SmppSmsc.SmppSmscServer(0, SmsSetup.SmscSystemId, SmsSetup.SmscPassword);

    /// <summary>The provider API stand-in the SMS setup's Galrotro connection sends to.</summary>
    public ProviderStandIn Provider { get; } = new ProviderStandIn();

    public ServerFixture()
    {
        Smsc.Start();
        SmsSetup.Seed(Smsc.Port, Provider.Url);
        Start();
    }

    /// <summary>
    /// The program's process (dotnet running the starter).
    /// </summary>
    public Process Process => _process;

    /// <summary>
    /// Starts the program again, e.g. after a test stopped it.
    /// </summary>
    public void Start()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Ozeki.sln"))) root = Path.GetDirectoryName(root);
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        string serverDir = Path.Combine(root, "Server", "bin", configuration, "net10.0");
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = serverDir, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(serverDir, "Starter.dll"));
        start.ArgumentList.Add("/foreground");
        // The web server listens while the apps are still making their pages (an app's page asked
        // for then is not found yet): the program has started when its kernel says so.
        var started = new ManualResetEventSlim();
        _process = new Process { StartInfo = start };
        _process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Kernel: Kernel started.") == true) started.Set(); };
        _process.Start();
        _process.BeginOutputReadLine();
        for (int i = 0; i < 180 && !started.Wait(1000) && !_process.HasExited; i++) { }
    }

    /// <summary>
    /// Waits for the web server to answer.
    /// </summary>
    public async Task<HttpResponseMessage> GetAsync(string query, HttpClient client = null)
    {
        for (int i = 0; ; i++)
        {
            try
            {
                return await (client ?? _client).GetAsync(Url + query);
            }
            catch (HttpRequestException) when (i < 120 && !_process.HasExited)
            {
                await Task.Delay(500);
            }
        }
    }

    /// <summary>
    /// A browser of its own: it keeps its session cookie in its own CookieContainer.
    /// </summary>
    public static HttpClient NewBrowser() =>
        new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(10) };

    public static async Task<string> PostFormAsync(HttpClient browser, string query, Dictionary<string, string> form)
    {
        var response = await browser.PostAsync(Url + query, new FormUrlEncodedContent(form));
        return await response.Content.ReadAsStringAsync();
    }

    public void Dispose()
    {
        _process.Kill(entireProcessTree: true);
        _process.WaitForExit();
        SmsSetup.Remove();
        Smsc.Dispose();
        Provider.Dispose();
    }
}

/// <summary>
/// One program for every test class: they share its port and data folder.
/// </summary>
[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}

[Collection("Server")]
public class ServerStartTests
{
    private readonly ServerFixture _server;

    public ServerStartTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task StartedProgramServesTheLoginPage()
    {
        // A browser of its own: the fixture's client may already hold a session cookie.
        var response = await _server.GetAsync("", ServerFixture.NewBrowser());
        string html = await response.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<title>Login</title>", html);
        Assert.Contains("name=\"Password\"", html);
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("OzSessionID="));
    }

    [Fact]
    public async Task GuestGetsTheLoginPageForAProtectedPageAndThe404PageForAnUnknownOne()
    {
        string home = await (await _server.GetAsync("?a=Home")).Content.ReadAsStringAsync();
        Assert.Contains("<title>Login</title>", home);

        string unknown = await (await _server.GetAsync("?a=NoSuchPage")).Content.ReadAsStringAsync();
        Assert.Contains("<title>404</title>", unknown);
        Assert.DoesNotContain("name=\"Password\"", unknown);
    }

    [Fact]
    public async Task WrongPasswordStaysOnTheLoginPageAndTheRightOneGetsPastIt()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);

        string failed = await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "wrong" });
        Assert.Contains("Invalid username or password", failed);
        Assert.Contains("<title>Login</title>", await (await _server.GetAsync("", browser)).Content.ReadAsStringAsync());

        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        string home = await (await _server.GetAsync("", browser)).Content.ReadAsStringAsync();
        Assert.Contains("<title>Desktop</title>", home);
        Assert.DoesNotContain("name=\"Password\"", home);
    }

    [Fact]
    public async Task PagesLinkTheBrowserScriptAndTheLinkedFilesAreServedWithTheirType()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        string html = await (await _server.GetAsync("", browser)).Content.ReadAsStringAsync();
        Assert.Contains("src=\"WebGui.js?v=", html);
        Assert.Contains("href=\"DefaultLayout.css?v=", html);
        Assert.Contains("href=\"LoginForm/3/LoginForm.css?v=", html);

        var script = await _server.GetAsync("WebGui.js?v=1", browser);
        Assert.Equal(HttpStatusCode.OK, script.StatusCode);
        Assert.Equal("application/javascript", script.Content.Headers.ContentType.MediaType);
        Assert.Contains("function clientAction(", await script.Content.ReadAsStringAsync());

        // Linked relative to a page in an application folder.
        var css = await _server.GetAsync("Control%20Panel/LoginForm/3/LoginForm.css", browser);
        Assert.Equal(HttpStatusCode.OK, css.StatusCode);
        Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);

        Assert.Equal(HttpStatusCode.NotFound, (await _server.GetAsync("NoSuchFile.js", browser)).StatusCode);
    }

    // The request clientAction sends: the page's own URL, the action in the body.
    [Fact]
    public async Task ClientActionOfTheLoginFormGetsAnUpdateOrAnExecute()
    {
        using HttpClient browser = ServerFixture.NewBrowser();
        string page = await (await _server.GetAsync("?a=Login", browser)).Content.ReadAsStringAsync();
        string id = System.Text.RegularExpressions.Regex.Match(page, "id=\"(gpc\\d+)\" class=\"LoginForm\"").Groups[1].Value;
        Dictionary<string, string> action(string password) => new()
        {
            ["Username"] = "admin", ["Password"] = password, ["ca"] = "Login",
            ["mode"] = "AjaxUpdate", ["id"] = id, ["browsertabid"] = "T1", ["boottick"] = "0"
        };

        var failed = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(await ServerFixture.PostFormAsync(browser, "?a=Login", action("wrong")));
        Assert.Contains(failed, x => x["type"] == "Update" && x["id"] == id && x["data"].Contains("Invalid username or password"));

        var passed = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(await ServerFixture.PostFormAsync(browser, "?a=Login", action("admin")));
        Assert.Contains(passed, x => x["type"] == "Execute" && x["data"].Contains("a=Home"));
    }
}
