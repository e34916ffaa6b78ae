using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MimeKit;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The admin adds an SMTP client connection through the Control Panel's connection type list
/// (Messaging connection, E-mail client connection, SMTP client), pointed at an SMTP server on
/// 127.0.0.1 (Debian's python3-aiosmtpd); a message addressed to the connection goes out as an e-mail.
/// </summary>
[Collection("Server")]
public class EmailClientConnectionTests
{
    private const string ControlPanel = "Control+Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=Connections";
    private readonly ServerFixture _server;

    public EmailClientConnectionTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AnSmtpClientAddedInTheControlPanelMailsAMessageAddressedToIt()
    {
        int port = FreePort();
        using var smtpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true });
        var output = new StringBuilder();
        smtpd.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        smtpd.BeginOutputReadLine();
        try
        {
            string name = "mail" + Guid.NewGuid().ToString("N")[..6];
            using HttpClient admin = ServerFixture.NewBrowser();
            await _server.GetAsync("", admin);
            await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });

            string html = await (await _server.GetAsync(ControlPanel, admin)).Content.ReadAsStringAsync();
            string form = await Click(admin, Regex.Match(html, "<button id=\"(gpc\\d+)\"[^>]*>Create new Connection").Groups[1].Value);
            foreach (string kind in new[] { "Messaging connection", "E-mail client connection", "SMTP client" })
                form = await Click(admin, Regex.Match(form, "<div id=\"(gpc\\d+)\" class=\"OzDefaultHorizontalList TypeSelectorItem\"[^>]*><img[^>]*/><label id=\"gpc\\d+\">" + kind + "</label>").Groups[1].Value);
            var fields = new Dictionary<string, string>
            {
                ["id"] = Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value,
                ["ca"] = "OnClick", ["mode"] = "AjaxUpdate", ["browsertabid"] = "T1",
                ["Name"] = name, ["SMTPServerSMTPHost"] = "127.0.0.1", ["SMTPServerSMTPPort"] = port.ToString(),
                ["SMTPServerSMTPSecurity"] = "0", ["SMTPServerSMTPAuthentication"] = "1",
                ["SMTPAddressFromFromEmail"] = "gateway@example.org", ["SMTPAddressToEmailToAddress"] = "bob@example.org",
                ["ConfigConnectOnStartup"] = "true", ["ConfigCanLogMessagingEvents"] = "true",
            };
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync(ServerFixture.Url + ControlPanel, new FormUrlEncodedContent(fields))).StatusCode);

            // An HTTP user sends a message to the connection by its name; the SMTP client mails it to
            // its configured recipient, the number not being an e-mail address.
            using var api = new HttpClient(new HttpClientHandler { UseCookies = false });
            api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(SmsSetup.TesterUser + ":" + SmsSetup.Password)));
            var sent = await api.PostAsync(ServerFixture.Url + "api/v2/messages", new StringContent("{\"to\":\"" + name + "\",\"content\":\"Hello by e-mail\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Created, sent.StatusCode);

            MimeMessage mail = null;
            for (int i = 0; i < 60 && mail == null; i++, await Task.Delay(250))
                lock (output)
                    if (output.ToString().Contains("END MESSAGE"))
                    {
                        string text = output.ToString();
                        int start = text.IndexOf('\n', text.IndexOf("MESSAGE FOLLOWS")) + 1;
                        mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(text[start..text.IndexOf("------------ END")])));
                    }
            Assert.NotNull(mail);
            Assert.Equal("bob@example.org", mail.To.Mailboxes.Single().Address);
            Assert.Equal("gateway@example.org", mail.From.Mailboxes.Single().Address);
            Assert.Equal("Hello by e-mail", mail.Subject);
            Assert.Contains("Hello by e-mail", mail.TextBody ?? mail.HtmlBody);
        }
        finally
        {
            smtpd.Kill();
        }
    }

    /// <summary>
    /// Clicks a control of the Control Panel page and returns the HTML its answer puts on the page.
    /// </summary>
    private static async Task<string> Click(HttpClient admin, string id)
    {
        Assert.NotEmpty(id);
        var response = await admin.PostAsync(ServerFixture.Url + ControlPanel,
            new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = id, ["ca"] = "OnClick", ["mode"] = "AjaxUpdate", ["browsertabid"] = "T1" }));
        var parts = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray();
        return string.Concat(parts.Select(p => p.TryGetProperty("data", out var d) && d.ValueKind == JsonValueKind.String ? d.GetString() : ""));
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
