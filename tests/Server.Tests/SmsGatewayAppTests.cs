using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The SMS Gateway app used as a browser does (see ControlPanelUsersTests): its install pages and
/// routing page with their forms (mode=AjaxUpdate requests naming the clicked button), then a
/// message of the new user through the HTTP API goes out over them and shows in the tester's folder.
/// </summary>
[Collection("Server")]
public class SmsGatewayAppTests
{
    private const string App = "SMS+Gateway/";
    private readonly ServerFixture _server;

    public SmsGatewayAppTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminSetsUpATesterConnectionAUserAndARouteInTheAppAndAnApiMessageOfTheUserGoesOutOverThem()
    {
        string suffix = Guid.NewGuid().ToString("N")[..6];
        string tester = "gwtester" + suffix, user = "gwuser" + suffix, route = "gwroute" + suffix;
        using HttpClient admin = await LoggedIn();

        string desktop = await Page(admin, "?a=Home");
        Assert.Contains("SMS Gateway", desktop);
        string home = await Page(admin, App + "?a=Home");
        Assert.Contains(">in_admin<", home);
        Assert.Contains(">Tester connection<", await Page(admin, App + "?a=Driver+install"));

        try
        {
            await SubmitForm(admin, App + "?a=InstallSoloDriver&typetoinstall=OzC_TesterConnection", new()
            {
                ["Name"] = tester, ["DeliveryReportTesting"] = "true", ["ReturnImmediately"] = "true", ["DeliveryReportUndeliveredRate"] = "0",
                ["SubmitFailRate"] = "0", ["ConnetionOffLinePercent"] = "0", ["ConnetionSpeedinMPM"] = "60000",
            });
            await SubmitForm(admin, App + "?a=InstallSoloUser&typetoinstall=OzC_HttpUser", new()
            {
                ["Name"] = user, ["Username"] = user, ["Password"] = "pw" + suffix,
            });
            string routing = await Page(admin, App + "?a=Routing");
            string form = string.Join("", Updates(await Ajax(admin, App + "?a=Routing", new() { ["id"] = Button(routing, "Create new Route"), ["ca"] = "OnClick" })));
            var fields = Regex.Matches(form, "<input id=\"gpc\\d+\" type=\"(?:text|checkbox)\" name=\"(Conditions[^\"]+)\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            fields["Name"] = route;
            fields["Source"] = user + "@localhost";
            fields["Destination"] = tester + "@localhost";
            fields["RoutingAction"] = "0";
            fields["id"] = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
            fields["ca"] = "OnClick";
            await Ajax(admin, App + "?a=Routing", fields);
            Assert.Contains(">" + route + "<", await Page(admin, App + "?a=Routing"));

            using var api = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":pw" + suffix)));
            var sent = await api.PostAsync(ServerFixture.Url + "api/v2/messages", new StringContent("{\"to\":\"+36205555555\",\"content\":\"Gateway " + suffix + "\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Created, sent.StatusCode);
            string id = JsonDocument.Parse(await sent.Content.ReadAsStringAsync()).RootElement.GetProperty("messageId").GetString();

            // The tester accepts it and returns its delivery report 3 s later.
            string status = null;
            for (int i = 0; i < 60 && status != "delivered"; i++, await Task.Delay(250))
            {
                var response = await api.GetAsync(ServerFixture.Url + "api/v2/messages/" + id);
                if (response.StatusCode == HttpStatusCode.OK)
                    status = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("status").GetString();
            }
            Assert.Equal("delivered", status);
            string accepted = await Page(admin, App + "?a=connection_details&ConnectionID=" + tester + "%40localhost&TableItem=Accepted");
            Assert.Contains("+36205555555", accepted);
        }
        finally
        {
            // The app's uninstall link removes each connection; the routes (the new one and the
            // inbound route the app made for the user) go from the store.
            await Page(admin, App + "?a=Home&Uninstall=" + user + "%40localhost");
            await Page(admin, App + "?a=Home&Uninstall=" + tester + "%40localhost");
            foreach (string file in Directory.GetFiles("/var/lib/ozeki/Data/Communication/Routing").Where(f => File.ReadAllText(f).Contains("&lt;Name&gt;" + route + "&lt;") || File.ReadAllText(f).Contains("&lt;Name&gt;in_" + user + "&lt;")))
                File.Delete(file);
        }
    }

    private async Task<HttpClient> LoggedIn()
    {
        HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        return browser;
    }

    private static async Task<string> Page(HttpClient browser, string query) =>
        await (await browser.GetAsync(ServerFixture.Url + query)).Content.ReadAsStringAsync();

    /// <summary>
    /// Opens an install page and clicks its form's Ok with the given fields.
    /// </summary>
    private static async Task SubmitForm(HttpClient browser, string page, Dictionary<string, string> fields)
    {
        string html = await Page(browser, page);
        fields["id"] = Regex.Match(html, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        fields["ca"] = "OnClick";
        string reply = await Ajax(browser, page, fields);
        Assert.Contains("connection_details", reply);
    }

    private static string Button(string html, string text) =>
        Regex.Match(html, "<button id=\"(gpc\\d+)\"[^>]*>" + text + "<").Groups[1].Value;

    private static async Task<string> Ajax(HttpClient browser, string page, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    private static IEnumerable<string> Updates(string reply) =>
        JsonDocument.Parse(reply).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString());
}
