using Xunit;

namespace Server.Tests;

/// <summary>
/// The Modbus Gateway app, installed at the first start, opens on its home page with the inbound
/// and outbound routes.
/// </summary>
[Collection("Server")]
public class ModbusGatewayTests
{
    private readonly ServerFixture _server;

    public ModbusGatewayTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task ModbusGatewayOpensOnItsRoutes()
    {
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });

        // The apps start after the web server answers.
        string html = "";
        for (int i = 0; i < 60 && !(html.Contains("Incoming") && html.Contains("Outgoing")); i++)
        {
            if (i > 0) await Task.Delay(500);
            html = await (await _server.GetAsync("Modbus%20Gateway/?a=Home", admin)).Content.ReadAsStringAsync();
        }
        Assert.Contains("Incoming", html);
        Assert.Contains("Outgoing", html);
    }
}
