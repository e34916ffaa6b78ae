using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MimeKit;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The program's own e-mail services (064): a mail an e-mail client submits to the SMTP service
/// becomes a message of the SMTP user, which the routes carry to a POP3 and an IMAP user; their
/// e-mail clients download it through the POP3 and IMAP services.
/// </summary>
[Collection("Connection manager")]
public class EmailServerTests
{

    static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    static T Service<T>(T service, int port) where T : OzSrv_NetworkBase
    {
        service.Conf_Srv_NetworkService.Port = port;
        service.Connect();
        WaitFor(() => service.ConnectionState == OzConnectionState.Connected);
        return service;
    }

    static T User<T>(T user, string password) where T : OzC_NetworkUser_SmtpServer
    {
        user.CreateNewID();
        OzConnectionManager.Instance.Add(user);
        user.Password = password;
        return user;
    }

    [Fact]
    public void MailSubmittedToTheSmtpServiceIsDownloadedByThePop3AndImapUsers()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        // Started as the program starts it: connections added from then on (the SMTP service's own user) are started.
        OzConnectionManager.Instance.Start();
        OzMessageFactory.TakeOver();
        OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
        var bob = User(new OzC_NetworkUser_Pop3Server("bob"), "secret");
        var carol = User(new OzC_NetworkUser_ImapServer("carol"), "secret");
        var smtp = Service(new OzSrv_Email_SMTP(), FreePort());
        var pop3 = Service(new OzSrv_Email_POP3(), FreePort());
        var imap = Service(new OzSrv_Email_Imap(), FreePort());
        try
        {
            // With authentication off the SMTP service takes the mail as its default user; each
            // recipient that names a user (bob@localhost) gets the message without a route.
            var mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse("alice@example.org"));
            mail.To.Add(MailboxAddress.Parse("bob@localhost"));
            mail.To.Add(MailboxAddress.Parse("carol@localhost"));
            mail.Subject = "hi";
            mail.Body = new TextPart("plain") { Text = "hello" };
            using (var client = new SmtpClient())
            {
                client.Connect("127.0.0.1", smtp.Conf_Srv_NetworkService.Port, MailKit.Security.SecureSocketOptions.None);
                client.Send(mail);
                client.Disconnect(true);
            }
            WaitFor(() => bob.Msg.Qm.In.Select().Query().Count == 1 && carol.Msg.Qm.In.Select().Query().Count == 1);

            using (var client = new Pop3Client())
            {
                client.Connect("127.0.0.1", pop3.Conf_Srv_NetworkService.Port, MailKit.Security.SecureSocketOptions.None);
                client.Authenticate("bob", "secret");
                Assert.Equal(1, client.Count);
                Assert.Contains("hello", client.GetMessage(0).TextBody);
                client.Disconnect(true);
            }
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", imap.Conf_Srv_NetworkService.Port, MailKit.Security.SecureSocketOptions.None);
                client.Authenticate("carol", "secret");
                client.Inbox.Open(MailKit.FolderAccess.ReadWrite);
                Assert.Equal(1, client.Inbox.Count);
                Assert.Contains("hello", client.Inbox.GetMessage(0).TextBody);
                client.Disconnect(true);
            }
        }
        finally
        {
            smtp.Disconnect();
            pop3.Disconnect();
            imap.Disconnect();
        }
    }
}
