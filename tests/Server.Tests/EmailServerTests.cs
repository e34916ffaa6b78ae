using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The e-mail services (064) as the admin sets them up: the SMTP and POP3 services (Control Panel,
/// Services) on ports of their forms and a POP3 user (Control Panel, Connections); a mail submitted
/// to the SMTP service for the user's address is downloaded by the user's e-mail client.
/// </summary>
[Collection("Server")]
public class EmailServerTests
{
    private readonly ServerFixture _server;

    public EmailServerTests(ServerFixture server)
    {
        _server = server;
    }

    static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    [Fact]
    public async Task AMailToTheSmtpServiceIsDownloadedByThePop3User()
    {
        string user = "pop" + Guid.NewGuid().ToString("N")[..6];
        int smtpPort = FreePort(), pop3Port = FreePort();
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        await SubmitNewForm(admin, "Services", "OzSrv_Email_SMTP", new() { ["Name"] = "smtp" + smtpPort, ["ServicePort"] = smtpPort.ToString() });
        await SubmitNewForm(admin, "Services", "OzSrv_Email_POP3", new() { ["Name"] = "pop3" + pop3Port, ["ServicePort"] = pop3Port.ToString() });
        await SubmitNewForm(admin, "Connections", "OzC_NetworkUser_Pop3Server", new() { ["Name"] = user, ["Username"] = user, ["Password"] = "secret" });

        var mail = new MimeMessage();
        mail.From.Add(MailboxAddress.Parse("alice@example.org"));
        mail.To.Add(MailboxAddress.Parse(user + "@localhost"));
        mail.Subject = "hi";
        mail.Body = new TextPart("plain") { Text = "hello" };
        using (var smtp = new SmtpClient())
        {
            await Retry(() => smtp.ConnectAsync("127.0.0.1", smtpPort, SecureSocketOptions.None));
            await smtp.SendAsync(mail);
            await smtp.DisconnectAsync(true);
        }

        string text = null;
        for (int i = 0; i < 60 && text == null; i++)
        {
            using var pop3 = new Pop3Client();
            await Retry(() => pop3.ConnectAsync("127.0.0.1", pop3Port, SecureSocketOptions.None));
            await pop3.AuthenticateAsync(user, "secret");
            if (pop3.Count == 1)
                text = (await pop3.GetMessageAsync(0)).TextBody;
            else
                await Task.Delay(1000);
        }
        Assert.Equal("hi hello", text?.Trim());
    }

    /// <summary>A service listens once the program has started it after its form was saved.</summary>
    static async Task Retry(Func<Task> connect)
    {
        for (int i = 0; ; i++)
        {
            try
            {
                await connect();
                return;
            }
            catch (SocketException) when (i < 60)
            {
                await Task.Delay(1000);
            }
        }
    }

    /// <summary>
    /// The admin opens the new-item form by its type (?type=), fills it in and clicks Ok.
    /// </summary>
    private async Task SubmitNewForm(HttpClient admin, string panel, string type, Dictionary<string, string> fields)
    {
        string page = "Control+Panel/?a=Home&Settings_NavigationPanel_SelectedPanel=" + panel + "&type=" + type;
        string html = await (await _server.GetAsync(page, admin)).Content.ReadAsStringAsync();
        fields["id"] = Regex.Match(html, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;
        fields["ca"] = "OnClick";
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await admin.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }
}
