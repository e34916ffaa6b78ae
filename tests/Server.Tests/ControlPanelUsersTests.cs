using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The Control Panel's Users page used as a browser does: mode=AjaxUpdate requests that name the
/// clicked component (id, ca) and carry the form's fields; the reply is a list of {type,id,data}.
/// </summary>
[Collection("Server")]
public class ControlPanelUsersTests
{
    private const string UsersPage = "Control+Panel/?a=Users";
    private readonly ServerFixture _server;

    public ControlPanelUsersTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminAddsAUserThroughTheUsersFormAndTheUserLogsIn()
    {
        string name = "alice" + Guid.NewGuid().ToString("N")[..6];
        (HttpClient admin, string form) = await OpenNewUserForm();

        string reply = await Submit(admin, form, name, name + "@localhost", "secret123");

        Assert.Contains(">" + name + "<", reply);
        Assert.Contains(">" + name + "<", await (await _server.GetAsync(UsersPage, admin)).Content.ReadAsStringAsync());
        using HttpClient user = await LoggedIn(name, "secret123");
        Assert.Contains("<title>Desktop</title>", await (await _server.GetAsync("", user)).Content.ReadAsStringAsync());
        // Its chat account is available, so the notices of its chats reach it.
        string available = await (await _server.GetAsync("?a=available&chatuser=" + name + "@localhost", user)).Content.ReadAsStringAsync();
        Assert.Matches(@"<body>\s*Connected\s*</body>", available);
    }

    [Fact]
    public async Task AnEmptyUserNameGetsTheValidatorsMessage()
    {
        (HttpClient admin, string form) = await OpenNewUserForm();

        string reply = await Submit(admin, form, "", "", "secret123");

        Assert.Contains("Value is empty.", reply);
    }

    private async Task<HttpClient> LoggedIn(string user, string password)
    {
        HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = user, ["Password"] = password });
        return browser;
    }

    /// <summary>
    /// Logs in as admin, opens the Users page and clicks its "Create new User" button; returns the
    /// HTML of the form the reply puts in place.
    /// </summary>
    private async Task<(HttpClient, string)> OpenNewUserForm()
    {
        HttpClient admin = await LoggedIn("admin", "admin");
        string page = await (await _server.GetAsync(UsersPage, admin)).Content.ReadAsStringAsync();
        string create = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>Create new User<").Groups[1].Value;

        string reply = await Ajax(admin, new() { ["id"] = create, ["ca"] = "OnClick" });

        string form = Updates(reply).Single(d => d.Contains("name=\"Username\""));
        return (admin, form);
    }

    /// <summary>
    /// Clicks the form's Ok with its fields (the password RSA-encrypted with the form's key);
    /// returns the HTML the reply updates.
    /// </summary>
    private static async Task<string> Submit(HttpClient admin, string form, string name, string username, string password)
    {
        string ok = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        using RSA rsa = RSA.Create();
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(Regex.Match(form, "name=\"pubkey\" value=\"([^\"]+)\"").Groups[1].Value), out _);
        string encrypted = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.Pkcs1));
        string reply = await Ajax(admin, new() { ["id"] = ok, ["ca"] = "OnClick", ["Name"] = name, ["Username"] = username, ["Password"] = encrypted });
        return string.Join("", Updates(reply));
    }

    private static async Task<string> Ajax(HttpClient browser, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + UsersPage, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    private static IEnumerable<string> Updates(string reply) =>
        JsonDocument.Parse(reply).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString());
}
