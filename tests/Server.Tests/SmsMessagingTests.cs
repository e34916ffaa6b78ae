using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Messages sent through the HTTP API by HTTP users (SmsSetup) and routed to a Tester, a Loopback
/// and an SMPP client connection: the API's replies, the statuses the delivery reports bring, the
/// loopback's returned message and what the SMSC stand-in received.
/// </summary>
[Collection("Server")]
public class SmsMessagingTests
{
    private readonly ServerFixture _server;

    public SmsMessagingTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task V2MessagesThroughTheTesterConnectionGetSubmittedThenTheirDeliveryReport()
    {
        using HttpClient api = await Api(SmsSetup.TesterUser);
        var ids = new List<string>();
        foreach (string text in new[] { "Hello 1", "Hello 2" })
        {
            (HttpStatusCode status, JsonElement sent) = await Send(api, "{\"to\":\"+36201111111\",\"content\":\"" + text + "\"}");
            Assert.Equal(HttpStatusCode.Created, status);
            Assert.Equal("queued", sent.GetProperty("status").GetString());
            ids.Add(sent.GetProperty("messageId").GetString());
        }

        // The tester accepts at once and returns the report 3 s later; 1 % of its reports say undelivered.
        string[] first = await Task.WhenAll(ids.Select(id => WaitForStatus(api, id, s => s != "queued")));
        Assert.All(first, s => Assert.Equal("submitted", s));
        string[] final = await Task.WhenAll(ids.Select(id => WaitForStatus(api, id, s => s != "submitted")));
        Assert.All(final, s => Assert.Contains(s, new[] { "delivered", "undelivered" }));
        Assert.Contains("delivered", final);

        (HttpStatusCode empty, JsonElement error) = await Send(api, "{\"to\":\"\",\"content\":\"Hello\"}");
        Assert.Equal(HttpStatusCode.UnprocessableEntity, empty);
        Assert.Equal("Recipient phone number in 'to' cannot be empty.", error.GetProperty("error").GetProperty("description").GetString());
    }

    [Fact]
    public async Task LoopbackReturnsTheMessageToTheInboxWithTheAddressesSwapped()
    {
        using HttpClient api = await Api(SmsSetup.LoopbackUser);
        await SmsSetup.MoveRouteToTop(_server, "in_" + SmsSetup.LoopbackUser);
        string text = "Loop " + Guid.NewGuid().ToString("N")[..8];

        (HttpStatusCode status, _) = await Send(api, "{\"from\":\"+36209999999\",\"to\":\"+36204444444\",\"content\":\"" + text + "\"}");
        Assert.Equal(HttpStatusCode.Created, status);

        JsonElement returned = default;
        for (int i = 0; i < 40 && returned.ValueKind == JsonValueKind.Undefined; i++, await Task.Delay(500))
        {
            JsonElement inbox = JsonDocument.Parse(await api.GetStringAsync(ServerFixture.Url + "api/v2/messages?folder=inbox&view=full")).RootElement;
            returned = inbox.GetProperty("messages").EnumerateArray().FirstOrDefault(m => m.GetProperty("content").GetString() == text);
        }
        Assert.NotEqual(JsonValueKind.Undefined, returned.ValueKind);
        Assert.Equal("+36204444444", returned.GetProperty("from").GetString());
        Assert.Equal("+36209999999", returned.GetProperty("to").GetString());
    }

    [Fact]
    public async Task V1SendMessageReturnsTheMessageId()
    {
        using HttpClient api = await Api(SmsSetup.TesterUser);
        string reply = await api.GetStringAsync(ServerFixture.Url + "api?command=SendMessage&username=" + SmsSetup.TesterUser + "&password=" + SmsSetup.Password +
            "&recipient=%2B36203333333&messagetype=SMS:TEXT&messagedata=Hello+v1");

        string id = System.Text.RegularExpressions.Regex.Match(reply, "<messageid>([^<]+)</messageid>", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
        Assert.NotEmpty(id);
        Assert.Equal(HttpStatusCode.OK, (await api.GetAsync(ServerFixture.Url + "api/v2/messages/" + id)).StatusCode);
    }

    [Fact]
    public async Task SmppClientSubmitsToTheSmscAndItsReceiptMakesTheMessageDelivered()
    {
        using HttpClient api = await Api(SmsSetup.SmppUser);
        string to = "+3620" + Random.Shared.Next(1000000, 9999999);

        (HttpStatusCode status, JsonElement sent) = await Send(api, "{\"to\":\"" + to + "\",\"content\":\"Hello SMPP\"}");
        Assert.Equal(HttpStatusCode.Created, status);

        string id = sent.GetProperty("messageId").GetString();
        Assert.Equal("delivered", await WaitForStatus(api, id, s => s == "delivered" || s == "undelivered"));
        var received = _server.Smsc.Messages.Single(m => m.Destination == to);
        // Without an activated license one SMS in twelve carries the trial notice instead.
        Assert.True(received.Text == "Hello SMPP" || received.Text.Contains("Trial"), received.Text);
        Assert.Contains(_server.Smsc.LogLines, l => l.StartsWith("deliver_sm receipt") && l.Contains("id:" + received.MessageId + " "));
    }

    [Fact]
    public async Task MessageThroughTheOzxClientReachesTheOzxUserAndItsDeliveryReportComesBack()
    {
        // The client logs in to the OZX service some seconds after the start (its first try comes before the service listens).
        string log = Path.Combine(Ozeki.ZenbeNex.DataDir, "Logs", "System.txt");
        await _server.GetAsync("");
        for (int i = 0; i < 120 && !File.ReadAllText(log).Contains("smstest_ozxclient@localhost: Connection online."); i++) await Task.Delay(500);
        using HttpClient api = await Api(SmsSetup.OzxSender);
        (HttpStatusCode status, JsonElement sent) = await Send(api, "{\"to\":\"+36201111111\",\"content\":\"Hello OZX\"}");
        Assert.Equal(HttpStatusCode.Created, status);
        string id = sent.GetProperty("messageId").GetString();
        Assert.Contains(await WaitForStatus(api, id, s => s == "delivered" || s == "undelivered"), new[] { "delivered", "undelivered" });
    }

    /// <summary>
    /// An API client logged in as the HTTP user (Basic); it waits for the program to answer.
    /// </summary>
    private async Task<HttpClient> Api(string user)
    {
        var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(10) };
        await _server.GetAsync("", client);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + SmsSetup.Password)));
        return client;
    }

    private static async Task<(HttpStatusCode, JsonElement)> Send(HttpClient api, string json)
    {
        var response = await api.PostAsync(ServerFixture.Url + "api/v2/messages", new StringContent(json, Encoding.UTF8, "application/json"));
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    /// <summary>
    /// While a connection is submitting a message, the message is in none of the user's folders
    /// (404); the status is read again until it is reached or 15 s have passed.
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
