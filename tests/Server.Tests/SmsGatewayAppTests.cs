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
/// message of the new user through the HTTP API goes out over them.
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

        // The first desktop of a fresh data folder holds the app too.
        Assert.Contains("SMS Gateway", await Page(admin, "?a=Home"));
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
            // The app gives a new user the inbound route from any SMS connection, first in the table.
            string routing = await Page(admin, App + "?a=Routing");
            Assert.Equal("in_" + user, Regex.Match(routing, "route_id=[^>]*><label id=\"gpc\\d+\">([^<]+)<").Groups[1].Value);
            string form = string.Join("", Updates(await Ajax(admin, App + "?a=Routing", new() { ["id"] = Button(routing, "Create new Route"), ["ca"] = "OnClick" })));
            var fields = Regex.Matches(form, "<input id=\"gpc\\d+\" type=\"(?:text|checkbox)\" name=\"(Conditions[^\"]+)\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // The From and To lists take the choice as the browser sends it: on change, then with the form.
            foreach ((string list, string value) in new[] { ("Source", user + "@localhost"), ("Destination", tester + "@localhost") })
            {
                await Ajax(admin, App + "?a=Routing", new() { ["id"] = Regex.Match(form, "<select id=\"(gpc\\d+)\" name=\"" + list + "\"").Groups[1].Value, ["ca"] = "OnChange", ["value"] = value });
                fields[list] = value;
            }
            fields["Name"] = route;
            fields["id"] = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
            fields["ca"] = "OnClick";
            await Ajax(admin, App + "?a=Routing", fields);
            Assert.Contains(">" + route + "<", await Page(admin, App + "?a=Routing"));
            // A new route goes to the end of the table, after the default outbound routes that the
            // gateway apps make on their first launch (the Modbus Gateway's takes every user's messages).
            await SmsSetup.MoveRouteToTop(_server, route);

            using var api = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":pw" + suffix)));
            var sent = await api.PostAsync(ServerFixture.Url + "api/v2/messages", new StringContent("{\"to\":\"+36205555555\",\"content\":\"Gateway " + suffix + "\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Created, sent.StatusCode);
            string id = JsonDocument.Parse(await sent.Content.ReadAsStringAsync()).RootElement.GetProperty("messageId").GetString();

            // The tester the app installed accepts it over the new route and returns its delivery
            // report, next to the tester the messaging tests load from disk.
            string status = null;
            for (int i = 0; i < 120 && status != "delivered"; i++, await Task.Delay(250))
            {
                var response = await api.GetAsync(ServerFixture.Url + "api/v2/messages/" + id);
                if (response.StatusCode == HttpStatusCode.OK)
                    status = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("status").GetString();
            }
            Assert.Equal("delivered", status);
        }
        finally
        {
            // The routing grid deletes the new route and the user's inbound route (which would
            // take the other tests' incoming messages); the app's uninstall link removes each connection.
            string routing = await Page(admin, App + "?a=Routing");
            foreach (string name in new[] { route, "in_" + user })
                await Ajax(admin, App + "?a=Routing", new() { ["id"] = Regex.Match(routing, "<input id=\"(gpc\\d+)\" type=\"checkbox\"(?:(?!<tr).)*>" + name + "<").Groups[1].Value, ["ca"] = "OnChange", ["checked"] = "true" });
            await Ajax(admin, App + "?a=Routing", new() { ["id"] = Button(routing, "Delete"), ["ca"] = "OnClick" });
            for (int i = 0; i < 120 && (await Page(admin, App + "?a=Routing")).Contains(">in_" + user + "<"); i++)
                await Task.Delay(250);
            await Page(admin, App + "?a=Home&Uninstall=" + user + "%40localhost");
            await Page(admin, App + "?a=Home&Uninstall=" + tester + "%40localhost");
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
