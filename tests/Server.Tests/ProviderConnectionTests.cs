/*
 * Exercises the program's SMS provider connections end to end over HTTP. The first test logs in as
 * admin and clicks through the Control Panel's connection type selector with AJAX posts. It checks
 * that the provider kinds are offered, creates one and finds its stored connection file. The
 * second test sends a message through the REST API and waits for _server.Provider to record the
 * outgoing request. It then posts a delivery report and an incoming message to the connection's
 * callback path, polling the API for the status change and the inbox entry. Click, Kinds, Post and
 * WaitForStatus are the shared helpers.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// SMS service provider connections (177): the admin finds them among the Control Panel's
/// connection types and adds one; a message routed to a provider connection goes to the provider's
/// HTTP API (the stand-in) and the provider's callbacks on the program's own HTTP path bring its
/// delivery report and an incoming message.
/// </summary>
[Collection("Server")]
public class ProviderConnectionTests
{
    private const string Page = "Control+Panel/?a=Home";
    private readonly ServerFixture _server;

    public ProviderConnectionTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminFindsTheProvidersAmongTheSmsConnectionTypesAndAddsOne()
    {
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        string page = await (await _server.GetAsync(Page, admin)).Content.ReadAsStringAsync();
        // The Create new Connection button's id comes from the rendered page; every later id comes
        // from the markup each click returns.
        string create = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>Create new Connection<").Groups[1].Value;

        // Create new Connection > Messaging connection > SMS connection: the provider kinds.
        var kinds = Kinds(await Click(admin, create));
        kinds = Kinds(await Click(admin, kinds["Messaging connection"]));
        kinds = Kinds(await Click(admin, kinds["SMS connection"]));
        // Superset lets the selector offer more kinds than these, but every kind listed here must
        // be present.
        Assert.Superset(new HashSet<string> { "Clickatell client", "Twilio client", "Telnyx client", "Sinch client", "ClickSend client", "Infobip client",
            "MessageBird", "Nexmo client", "Vonage client", "MTN MADAPI client", "Galrotro Hungary client",
            "Cameroon, MTN ParlayX Connection", "SMS Sunrise" }, kinds.Keys.ToHashSet());

        string form = await Click(admin, kinds["Twilio client"]);
        Assert.Contains("Please enter your API credentials of your Twilio account", form);
        string name = "prtwilio" + Guid.NewGuid().ToString("N")[..6];
        // The pattern allows an optional backslash before each quote, so the Ok button is found
        // whether the markup's quotes are escaped or not.
        string ok = Regex.Match(form, "<input id=\\\\?\"(gpc\\d+)\\\\?\" type=\\\\?\"submit\\\\?\"[^>]*value=\\\\?\"Ok").Groups[1].Value;
        await Click(admin, ok, new() { ["Name"] = name });

        // Single fails the test unless exactly one stored connection file begins with the new
        // name.
        string file = Directory.GetFiles(Path.Combine(Ozeki.ZenbeNex.DataDir, "Communication", "Connections"), "C__" + name + "*").Single();
        try
        {
            // Latin-1 maps every byte to one character, so the stored file reads without decoding
            // errors and its ASCII class name can be searched for.
            Assert.Contains("OzC_TwilioRestClient", File.ReadAllText(file, Encoding.Latin1));
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Maps each type selector item's label text to its element id. A label that appears twice
    /// makes ToDictionary throw, failing the test.
    /// </summary>
    private static Dictionary<string, string> Kinds(string reply) =>
        Regex.Matches(reply, "<div id=\\\\?\"(gpc\\d+)\\\\?\" class=\\\\?\"[^\"\\\\]*TypeSelectorItem.*?<label[^>]*>([^<]*)</label>")
            .ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value);

    /// <summary>
    /// Posts an OnClick AJAX request for element id. It adds the mode and tab fields to the given
    /// form, changing a caller's dictionary in place. The reply is a JSON array, and only the data
    /// of its Update entries is joined, giving the markup the next regex searches.
    /// </summary>
    private static async Task<string> Click(HttpClient admin, string id, Dictionary<string, string> fields = null)
    {
        fields ??= new();
        fields["id"] = id;
        fields["ca"] = "OnClick";
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await admin.PostAsync(ServerFixture.Url + Page, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return string.Join("", JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update").Select(x => x.GetProperty("data").GetString()));
    }

    [Fact]
    public async Task MessageGoesToTheProviderApiAndTheProviderCallbacksBringItsReportAndAnIncomingMessage()
    {
        // Cookies are off, so each call is authorised by the Basic header alone.
        using var api = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(10) };
        await _server.GetAsync("", api);
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(SmsSetup.ProviderUser + ":" + SmsSetup.Password)));
        string text = "Provider " + Guid.NewGuid().ToString("N")[..8];

        int earlier;
        // Read under the same lock Serve takes when adding, so only requests made after this point
        // are searched below.
        lock (_server.Provider.Requests) earlier = _server.Provider.Requests.Count;
        var sent = await api.PostAsync(ServerFixture.Url + "api/v2/messages", new StringContent("{\"to\":\"+36201111111\",\"content\":\"" + text + "\"}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.Created, sent.StatusCode);
        string id = JsonDocument.Parse(await sent.Content.ReadAsStringAsync()).RootElement.GetProperty("messageId").GetString();

        // The provider got the credentials, the recipient and the text (unlicensed, 1 in 12 texts is the trial notice), and asked for a report.
        Dictionary<string, string> request = null;
        // Polls every 250 ms for up to 60 tries, about 15 s. A request matches when its text is
        // the message or the trial notice.
        for (int i = 0; i < 60 && request == null; i++, await Task.Delay(250))
            lock (_server.Provider.Requests) request = _server.Provider.Requests.Skip(earlier).FirstOrDefault(r => r.GetValueOrDefault("text") is string t && (t == text || t.Contains("Trial license")));
        Assert.NotNull(request);
        Assert.Equal(("gruser", "grpass", "+36201111111", "3"), (request["username"], request["password"], request["dst"], request["srr"]));
        Assert.Equal("submitted", await WaitForStatus(api, id, s => s != "queued"));
        string reference;
        // Serve answers requests one at a time, the Nth getting "gr-N". The request's 0-based
        // index plus one therefore gives the reference the program received; for example, index 4
        // gives "gr-5".
        lock (_server.Provider.Requests) reference = "gr-" + (_server.Provider.Requests.IndexOf(request) + 1);

        // The provider's delivery report on the connection's callback path.
        string callback = ServerFixture.Url + "galrotro/" + SmsSetup.Galrotro;
        // The report cites that reference. The callback must answer errorcode=0, and the message
        // status must move from submitted to delivered.
        string answer = await Post(callback, "type=SMSDeliveryReport&id=" + reference + "&state=4&finaldate=20300102030405&statuserrorcode=0");
        Assert.Equal("errorcode=0", answer);
        Assert.Equal("delivered", await WaitForStatus(api, id, s => s != "submitted"));

        // A message the provider received for the program lands in the user's inbox.
        await SmsSetup.MoveRouteToTop(_server, "in_" + SmsSetup.ProviderUser);
        string incoming = "Reply " + Guid.NewGuid().ToString("N")[..8];
        Assert.Equal("errorcode=0", await Post(callback, "type=SMSMessage&id=gr-in&timestamp=20300102030405&src=%2B36201111111&dst=%2B36209999999&text=" + Uri.EscapeDataString(incoming)));
        JsonElement got = default;
        for (int i = 0; i < 60 && got.ValueKind == JsonValueKind.Undefined; i++, await Task.Delay(250))
        {
            JsonElement inbox = JsonDocument.Parse(await api.GetStringAsync(ServerFixture.Url + "api/v2/messages?folder=inbox&view=full")).RootElement;
            got = inbox.GetProperty("messages").EnumerateArray().FirstOrDefault(m => m.GetProperty("content").GetString() == incoming);
        }
        // On failure, the assertion message carries both the inbox and the outbox listings.
        Assert.True(got.ValueKind != JsonValueKind.Undefined, await api.GetStringAsync(ServerFixture.Url + "api/v2/messages?folder=inbox&view=full") + " // " + await api.GetStringAsync(ServerFixture.Url + "api/v2/messages?folder=outbox&view=full"));
        Assert.Equal("+36201111111", got.GetProperty("from").GetString());
    }

    /// <summary>
    /// Uses a fresh client without the API's credentials or cookies, and returns the body whatever
    /// the status code.
    /// </summary>
    private static async Task<string> Post(string url, string form)
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var response = await client.PostAsync(url, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Polls the message's status every 250 ms, up to 60 times, until reached accepts it. A 404
    /// means the message is not listed yet and is skipped. The last status seen is returned, or
    /// null if the message was never found, so the caller's equality assertion shows where it
    /// stopped.
    /// </summary>
    private static async Task<string> WaitForStatus(HttpClient api, string id, Func<string, bool> reached)
    {
        string status = null;
        for (int i = 0; i < 60; i++, await Task.Delay(250))
        {
            var response = await api.GetAsync(ServerFixture.Url + "api/v2/messages/" + id);
            if (response.StatusCode == HttpStatusCode.NotFound)
                continue;
            status = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("status").GetString();
            if (reached(status))
                return status;
        }
        return status;
    }
}
