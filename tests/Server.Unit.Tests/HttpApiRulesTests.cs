using System.Net;
using System.Net.Sockets;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The HTTP API's rules: v1 commands are found by their "action" and filled from the request's
/// parameters, v2 paths reach their endpoints, and v2 refuses bad credentials.
/// </summary>
public class HttpApiRulesTests
{
    private static OzApi_Context_HttpRequest V1Request(params (string, string)[] parameters)
    {
        var list = parameters.ToDictionary(p => p.Item1, p => p.Item2);
        return new OzApi_Context_HttpRequest(new OzHttpRequestParamsBasic(null, null, list));
    }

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
        Assert.Equal((int)OzApi_ResponseCodes.Ok, error.Code);
        Assert.Equal("bob", authenticate.username);
    }

    [Fact]
    public void V1_AnUnknownCommandOrAMissingParameterGivesTheApisError()
    {
        Assert.Null(Commands().CreateCommand(V1Request(("action", "nosuchcommand")), out var unknown));
        Assert.Equal((int)OzApi_ResponseCodes.NotImplementedCommand, unknown.Code);
        Assert.Contains("nosuchcommand", unknown.Message);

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
        OzHttpApiV2RouteMatch one = router.MatchRoute("GET", "/api/v2/messages/abc%2D1");
        Assert.IsType<OzGetMessageEndpoint>(one.Endpoint);
        Assert.Equal("abc-1", one.MessageId);
        Assert.IsType<OzDeleteMessageEndpoint>(router.MatchRoute("DELETE", "/api/v2/messages/abc").Endpoint);
        Assert.Equal(404, Assert.Throws<OzHttpApiV2Exception>(() => router.MatchRoute("GET", "/api/v2/nothing")).Code);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Basic bm9jb2xvbg==")]
    [InlineData("Digest abc")]
    public async Task V2_TheAuthenticatorRefusesBadCredentials(string authorization)
    {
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
        HttpListenerContext raw = await http.GetContextAsync();

        var context = new OzHttpApiV2Context(new OzHttpRequestParamsBasic(new OzHttpListenerContextDotNet(raw), null, new Dictionary<string, string>()));
        var authenticator = new OzHttpApiV2Authenticator(new OzConf_AuthProvider());

        Assert.Equal(401, Assert.Throws<OzHttpApiV2Exception>(() => authenticator.AuthenticateAndResolveUser(context)).Code);
        raw.Response.Close();
        await sending;
    }
}
