/*
 * Exercises the HTTP API from both sides. v1 commands are built from a plain parameter dictionary
 * through the static OzApi_Commands registry. v2 paths go through OzHttpApiV2Router, and
 * credentials through OzHttpApiV2Authenticator, whose refusals surface as an OzHttpApiV2Exception
 * carrying an HTTP code. The webhook test runs a loopback HttpListener as the receiving site and a
 * routed phone as the message source. The API key test writes a user to a temporary folder and
 * reads it back with a second item manager, standing for a restart.
 */
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The HTTP API's rules: v1 commands are found by their "action" and filled from the request's
/// parameters, v2 paths reach their endpoints, and v2 refuses bad credentials; an HTTP user's
/// webhook gets its events.
/// </summary>
[Collection("Connection manager")]
public class HttpApiRulesTests
{
    /// <summary>
    /// Wraps name/value pairs as a v1 request with no listener context. ToDictionary throws on a
    /// repeated name, so each parameter may appear only once.
    /// </summary>
    private static OzApi_Context_HttpRequest V1Request(params (string, string)[] parameters)
    {
        var list = parameters.ToDictionary(p => p.Item1, p => p.Item2);
        return new OzApi_Context_HttpRequest(new OzHttpRequestParamsBasic(null, null, list));
    }

    /// <summary>
    /// Registers the authenticate command with the static registry on every use and returns the
    /// shared instance, so each test sees that command whatever ran before it.
    /// </summary>
    private static OzApi_Commands Commands()
    {
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Authenticate), new OzApi_Execute());
        return OzApi_Commands.Instance;
    }

    [Fact]
    public void V1_TheActionNamesTheCommandInAnyCaseAndItsParametersAreFilled()
    {
        OzApi_Command command = Commands().CreateCommand(V1Request(("action", "Authenticate"), ("username", "bob"), ("password", "pw")), out var error);

        var authenticate = Assert.IsType<OzApi_Command_Authenticate>(command);
        // Even a command built without trouble fills error, and the code in it is Ok.
        Assert.Equal((int)OzApi_ResponseCodes.Ok, error.Code);
        Assert.Equal("bob", authenticate.username);
    }

    [Fact]
    public void V1_AnOmittedOptionalParameterKeepsItsDefault()
    {
        // The lower-case action finds the same command as "Authenticate" does above.
        // responseformat is not sent, so it stays null.
        var authenticate = Assert.IsType<OzApi_Command_Authenticate>(Commands().CreateCommand(V1Request(("action", "authenticate"), ("username", "bob"), ("password", "pw")), out _));
        Assert.Null(authenticate.responseformat);
    }

    [Fact]
    public void V1_AnUnknownCommandOrAMissingParameterGivesTheApisError()
    {
        Assert.Null(Commands().CreateCommand(V1Request(("action", "nosuchcommand")), out var unknown));
        Assert.Equal((int)OzApi_ResponseCodes.NotImplementedCommand, unknown.Code);
        Assert.Contains("nosuchcommand", unknown.Message);

        // Here a "command" parameter names the command instead of "action". The username is left
        // out, so the error names that parameter in quotes.
        Assert.Null(Commands().CreateCommand(V1Request(("command", "authenticate"), ("password", "pw")), out var missing));
        Assert.Equal((int)OzApi_ResponseCodes.InvalidParameter, missing.Code);
        Assert.Contains("'username'", missing.Message);
    }

    [Fact]
    public void V2_MessagesPathsReachTheirEndpoints()
    {
        var router = new OzHttpApiV2Router();

        Assert.IsType<OzListMessagesEndpoint>(router.MatchRoute("GET", "/api/v2/messages").Endpoint);
        Assert.IsType<OzSendMessageEndpoint>(router.MatchRoute("POST", "/api/v2/messages").Endpoint);
        // The message id in the path is percent-decoded: %2D becomes '-', which gives "abc-1".
        OzHttpApiV2RouteMatch one = router.MatchRoute("GET", "/api/v2/messages/abc%2D1");
        Assert.IsType<OzGetMessageEndpoint>(one.Endpoint);
        Assert.Equal("abc-1", one.MessageId);
        Assert.IsType<OzDeleteMessageEndpoint>(router.MatchRoute("DELETE", "/api/v2/messages/abc").Endpoint);
        // An unknown v2 path does not yield an empty match; MatchRoute throws with code 404.
        Assert.Equal(404, Assert.Throws<OzHttpApiV2Exception>(() => router.MatchRoute("GET", "/api/v2/nothing")).Code);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Basic bm9jb2xvbg==")]
    [InlineData("Digest abc")]
    public async Task V2_TheAuthenticatorRefusesBadCredentials(string authorization)
    {
        // Port 0 lets the OS choose a port. The listener is stopped at once so HttpListener can
        // bind the same number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        using var client = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{port}/api/v2/messages");
        if (authorization != null)
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        Task<HttpResponseMessage> sending = client.SendAsync(request);
        // The raw context is taken before the authenticator runs, so the headers it reads are the
        // ones the client really sent.
        HttpListenerContext raw = await http.GetContextAsync();

        var context = new OzHttpApiV2Context(new OzHttpRequestParamsBasic(new OzHttpListenerContextDotNet(raw), null, new Dictionary<string, string>()));
        // A fresh OzConf_AuthProvider with its defaults, which none of the three Authorization
        // values may pass.
        var authenticator = new OzHttpApiV2Authenticator(new OzConf_AuthProvider());

        Assert.Equal(401, Assert.Throws<OzHttpApiV2Exception>(() => authenticator.AuthenticateAndResolveUser(context)).Code);
        // Closing the response lets the pending send finish, and awaiting it leaves no request
        // running after the test.
        raw.Response.Close();
        await sending;
    }
    // The user's webhook gets its incoming messages (the events it chose), signed with its secret;
    // the status of a message it sent goes to the URL that message carries.
    [Fact]
    public async Task V2_WebhookGetsTheIncomingMessageSignedAndTheSentMessagesStatus()
    {
        string url = $"http://127.0.0.1:{EmailServerTests.FreePort()}/";
        using var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        // A six-character GUID slice keeps this user's name apart from other users in the shared
        // connection manager.
        var user = new OzC_HttpUser("hook" + Guid.NewGuid().ToString("N")[..6]);
        var webhook = new OzPowerApiWebhook();
        webhook.Conf_ApiWebhook.Url = url + "account";
        // Only incoming messages are subscribed to here; the status checked in the second half is
        // expected at the URL the message itself carries.
        webhook.Conf_ApiWebhook.Events = "message.received";
        user.PowerHost.InstallPower(typeof(OzPowerApiWebhook), [webhook]);
        var phone = AppConnectionTests.RouteThrough(user);

        // Waits at most 10 seconds for the webhook's next request. If nothing comes, WhenAny
        // returns the delay task and Assert.Same fails. The response is closed before returning so
        // the sender is not left waiting.
        async Task<(string Path, string Body, string Signature)> post()
        {
            Task<HttpListenerContext> next = http.GetContextAsync();
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(10000)));
            HttpListenerContext context = next.Result;
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            return (context.Request.Url.AbsolutePath, body, context.Request.Headers["X-Hub-Signature-256"]);
        }

        AppConnectionTests.Send(phone, "hello hook");
        var received = await post();
        Assert.Equal("/account", received.Path);
        // The body is a JSON array of events, and its first element is the envelope holding type
        // and payload.
        var envelope = System.Text.Json.JsonDocument.Parse(received.Body).RootElement[0];
        Assert.Equal(("message.received", "hello hook"), (envelope.GetProperty("type").GetString(), envelope.GetProperty("payload").GetProperty("content").GetString()));
        // The expected signature is HMAC-SHA256 over the raw body bytes, keyed with the webhook's
        // own Secret as UTF-8. The header must equal "sha256=" followed by that value in
        // lower-case hex.
        byte[] mac = System.Security.Cryptography.HMACSHA256.HashData(System.Text.Encoding.UTF8.GetBytes(webhook.Conf_ApiWebhook.Secret), System.Text.Encoding.UTF8.GetBytes(received.Body));
        Assert.Equal("sha256=" + Convert.ToHexStringLower(mac), received.Signature);

        // This message is sent by the user rather than received. Its URL tag directs its status to
        // /message instead of the webhook's /account.
        var task = new OzMessageDeliveryTask(new OzMessage(user.ID, "+36209999999", null, "+36201111111", "status me"));
        task.Message.Tags.AddTag(OzHttpApiV2MessageMapper.WebhookUrlTagName, url + "message");
        user.Msg.Out(task);
        var status = await post();
        Assert.Equal("/message", status.Path);
        envelope = System.Text.Json.JsonDocument.Parse(status.Body).RootElement[0];
        // The status event must carry the message's own ID and the status "submitted".
        Assert.Equal(("message.status.updated", task.Message.ID, "submitted"), (envelope.GetProperty("type").GetString(),
            envelope.GetProperty("payload").GetProperty("messageId").GetString(), envelope.GetProperty("payload").GetProperty("status").GetString()));
    }

    // A user's API key > Delete, then a restart: the deleted key came back from the stored user
    // and still verified.
    [Fact]
    public void ADeletedApiKeyStaysDeletedAfterARestart()
    {
        // Each run gets its own folder, so no stored user from another run can be read back.
        string dir = Path.Combine(Path.GetTempPath(), "oz-apikey-" + Guid.NewGuid().ToString("N"));
        var manager = new OzItemManager<OzC>();
        manager.MakePersistent(new OzPersistenceFileConfig(dir, "C_"));
        var user = new OzC_HttpUser("keyuser");
        manager.Add(user);
        // Uses the user's existing key power if there is one, and creates it otherwise.
        var power = user.PowerHost.GetPower<OzPowerApiKey>() ?? user.PowerHost.CreatePower<OzPowerApiKey>();
        string key = power.GenerateNew();
        power.Delete();

        // A second manager over the same folder and prefix reads the user back from disk, as a
        // restarted program would.
        var again = new OzItemManager<OzC>();
        again.MakePersistent(new OzPersistenceFileConfig(dir, "C_"));
        // The key generated before Delete must no longer verify on the reloaded user.
        Assert.False(again[user.ID].PowerHost.GetPower<OzPowerApiKey>().Verify(key));
        Directory.Delete(dir, true);
    }
}
