/*
 * Tests serial port handling on Linux through socat pseudo-terminal pairs. SocatPair links one
 * pseudo-terminal to a /dev path the program opens and the other to a peer path the test reads or
 * writes. Each test logs in as admin, creates a pair, and polls pages or AJAX updates, since port
 * discovery and port opening happen in the background. Disposing the pair at the end of each test
 * stops socat and removes the link files.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Serial ports on Linux with socat's pseudo-terminal pairs standing in for devices: one end is
/// linked as /dev/ttyUSBnn (what the program sees), the test plays the device on the other.
/// </summary>
[Collection("Server")]
public class SerialPortTests
{
    private readonly ServerFixture _server;

    public SerialPortTests(ServerFixture server)
    {
        _server = server;
    }

    sealed class SocatPair : IDisposable
    {
        public readonly string Port, Peer;
        private readonly Process _socat;

        public SocatPair(string port, string peer)
        {
            Port = port;
            Peer = peer;
            // raw,echo=0 keeps the terminals from altering or echoing bytes, so what one side
            // writes reaches the other unchanged.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={peer}");
            // Waits up to 50 × 100 ms, about 5 s, for both links to appear; it goes on without
            // failing if they never do.
            for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(peer)); i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Killing socat closes both pseudo-terminals, and the links are then deleted so a
            // later run starts without them.
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(Port);
            File.Delete(Peer);
        }
    }

    private async Task<HttpClient> Admin()
    {
        HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        return browser;
    }

    [Fact]
    public async Task APortThatAppearsIsNoticedAndListedOnTheSerialPortsPage()
    {
        // The serial ports page keeps a port that is gone (disabled) in the stored port list, so
        // every run takes a name not seen before.
        string name = "/dev/ttyUSB" + Random.Shared.Next(100, 1000);
        using HttpClient admin = await Admin();
        const string page = "Control%20Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Serial%20ports";
        Assert.DoesNotContain(">" + name + "<", await (await _server.GetAsync(page, admin)).Content.ReadAsStringAsync());

        // name[11..] drops the 11-character "/dev/ttyUSB" prefix, so "/dev/ttyUSB457" pairs with
        // "/tmp/peer457".
        using var device = new SocatPair(name, "/tmp/peer" + name[11..]);

        // The Linux monitor looks at /dev every 10 seconds.
        bool listed = false;
        // Up to 25 one-second polls, which spans more than two 10-second scans.
        for (int i = 0; i < 25 && !listed; i++)
        {
            await Task.Delay(1000);
            listed = (await (await _server.GetAsync(page, admin)).Content.ReadAsStringAsync()).Contains(">" + name + "<");
        }
        Assert.True(listed);
    }

    [Fact]
    public async Task TerminalSendsTypedTextToTheDeviceAndShowsWhatTheDeviceWrites()
    {
        using var device = new SocatPair("/dev/ttyUSB93", "/tmp/peer93");
        // cat holds the peer open and prints what the program writes; its first line is awaited
        // further down.
        var reader = Process.Start(new ProcessStartInfo("cat", device.Peer) { RedirectStandardOutput = true });
        var read = reader.StandardOutput.ReadLineAsync();
        using HttpClient admin = await Admin();
        string html = await (await _server.GetAsync("Terminal/?a=Home", admin)).Content.ReadAsStringAsync();
        string id(string pattern) => Regex.Match(html, pattern).Groups[1].Value;
        // Element ids are generated per page, so each control is found in the rendered terminal
        // page by its class, name or caption.
        string port = id("id=\"(gpc\\d+)\"[^>]*class=\"ComboBox SerialPortComboEditable\"");
        string speed = id("id=\"(gpc\\d+)\" name=\"PortSpeed\"");
        string connect = id("id=\"(gpc\\d+)\"[^>]*>Connect<"), send = id("id=\"(gpc\\d+)\"[^>]*>Send<"), disconnect = id("id=\"(gpc\\d+)\"[^>]*>Disconnect<");
        string output = id("<textarea id=\"(gpc\\d+)\"[^>]*name=\"PortInput\""), input = id("<textarea id=\"(gpc\\d+)\"[^>]*name=\"TextAreaDataIn\"");
        // Sends one AJAX GET to the terminal page and parses the returned update list as
        // dictionaries of strings.
        async Task<List<Dictionary<string, string>>> act(string query) => JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
            await (await _server.GetAsync("Terminal/?a=Home&mode=AjaxUpdate&browsertabid=T1&" + query, admin)).Content.ReadAsStringAsync());

        // Speed and port are reported on blur, as a browser does when leaving the fields, before
        // Connect is clicked.
        await act($"id={speed}&ca=OnBlur&selectedValue=9600&selectedIndex=9");
        await act($"id={port}&ca=OnBlur&selectedValue=%2Fdev%2FttyUSB93&selectedIndex=0");
        await act($"id={connect}&ca=OnClick");
        // The port opens in the background; the user types once the Disconnect button comes on.
        for (int i = 0; i < 20 && !(await act("tick=1")).Any(x => x.GetValueOrDefault("id") == disconnect); i++)
            await Task.Delay(250);
        // The typed text goes to the PortInput box, and Send writes it to the port.
        await act($"id={output}&ca=OnBlur&Text=HELLO");
        await act($"id={send}&ca=OnClick");

        // WhenAny with a 5-second delay bounds the wait; the assertion fails if the delay finishes
        // first.
        Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
        Assert.Equal("HELLO", await read);
        reader.Kill();

        // Bytes written to the peer reach the program's end. The terminal shows CR and LF as
        // <CR><LF>, which arrive HTML-escaped in the update.
        using (var peer = new FileStream(device.Peer, FileMode.Open, FileAccess.Write))
            peer.Write("WORLD\r\n"u8);
        bool shown = false;
        for (int i = 0; i < 20 && !shown; i++)
        {
            await Task.Delay(250);
            // Only an Update for the TextAreaDataIn box counts.
            shown = (await act("tick=1")).Any(x => x["type"] == "Update" && x["id"] == input && x["data"].Contains("WORLD&lt;CR&gt;&lt;LF&gt;"));
        }
        Assert.True(shown);
    }

    [Fact]
    public async Task AGpsReceiverOnAnOpenedPortShowsItsFixOnTheGpsConnectionsDetailsPage()
    {
        string name = "/dev/ttyUSB" + Random.Shared.Next(100, 1000);
        using HttpClient admin = await Admin();
        using var device = new SocatPair(name, "/tmp/peer" + name[11..]);
        string port = "Control%20Panel/?a=Serial+port+details&SerialPortID=" + Uri.EscapeDataString(name), html = "";
        // The Linux monitor looks at /dev every 10 seconds; then the port has its details page.
        for (int i = 0; i < 25 && !html.Contains(">" + name + "<"); i++)
        {
            await Task.Delay(1000);
            html = await (await _server.GetAsync(port, admin)).Content.ReadAsStringAsync();
        }
        // The user opens the port with its Connected switch; its discovery listens to the device.
        string connected = Regex.Match(html, "Connected:</label></td><td[^>]*><div id=\"(gpc\\d+)\" class=\"SwitchButton\"").Groups[1].Value;
        await _server.GetAsync(port + "&mode=AjaxUpdate&browsertabid=T1&ca=OnChange&checked=true&id=" + connected, admin);

        // The GPS connection's id is "GPS_" followed by the port name and "@localhost".
        string details = "?a=connection_details&ConnectionID=" + Uri.EscapeDataString("GPS_" + name + "@localhost"), shown = "";
        try
        {
            for (int i = 0; i < 30 && !shown.Contains("Latitude:"); i++)
            {
                // The sentences are written again every second until the page shows a fix, so a
                // write made before the port is listened to is followed by another.
                using (var peer = new FileStream(device.Peer, FileMode.Open, FileAccess.Write))
                    peer.Write("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n"u8);
                await Task.Delay(1000);
                shown = Regex.Replace(await (await _server.GetAsync(details, admin)).Content.ReadAsStringAsync(), "<[^>]+>", " ");
            }
            // NMEA positions are ddmm.mmm, so 4807.038 gives 48 + 7.038/60 = 48.1173°, and
            // 01131.000 gives 11 + 31/60 ≈ 11.51666667°.
            Assert.Matches("Latitude: +48\\.11730000&#176;", shown);
            Assert.Matches("Longitude: +11\\.51666667&#176;", shown);
        }
        finally
        {
            // Deletes the stored connection file, whose name replaces each '/' of the port with
            // '_'; for example, "C__GPS__dev_ttyUSB457@localhost".
            File.Delete("/var/lib/ozeki/Data/Communication/Connections/C__GPS_" + name.Replace('/', '_') + "@localhost");
        }
    }
}
