/*
 * These tests run the program's SMTP, POP3 and IMAP services against MailKit clients over loopback
 * TCP. Each test gets the fresh connection manager that the constructor installs. The helpers pick
 * a free port and start a service, then poll until it is connected. They also create users whose
 * password is "secret" and put messages straight into a user's inbox queue. The SMTP tests check
 * delivery, routing to a phone number, text taken from HTML, authentication, the stored settings
 * and timer cleanup. The POP3 and IMAP tests check login, download, byte-range fetch and search.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The program's own e-mail services (064) as e-mail clients use them: a mail submitted to the
/// SMTP service becomes a message in the addressed user's inbox; POP3 and IMAP users download
/// their inbox through the POP3 and IMAP services.
/// </summary>
[Collection("Connection manager")]
public class EmailServerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this swaps the static `_instance` for a new
    /// manager through reflection. Users and services that one test adds therefore do not show up
    /// in the next test.
    /// </summary>
    public EmailServerTests()
    {
        // A private, in-memory connection manager, started as the program starts its own: the
        // connections added from then on (the SMTP service's own user too) are started.
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        // The background threads start first; the SMTP timer test later reads the CPU sync and CPU
        // async schedules of these threads.
        OzFeatureBackground.Instance.Start();
        OzConnectionManager.Instance.Start();
        OzMessageFactory.TakeOver();
        // Because of the IfNotInstalled form, the constructor of each test can call this again.
        OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
    }

    /// <summary>
    /// Binding to port 0 lets the operating system choose an unused loopback port. The listener is
    /// stopped at once so that the service can bind that port itself.
    /// </summary>
    internal static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    /// <summary>
    /// Polls up to 300 times at 100 ms, about 30 seconds, then checks once more. A condition that
    /// is never met fails the test instead of hanging it.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>
    /// The port has to be set before Connect, because the service listens on the configured port.
    /// The same typed instance is returned so that callers can read its port and settings.
    /// </summary>
    static T Listening<T>(T service) where T : OzSrv_NetworkBase
    {
        service.Conf_Srv_NetworkService.Port = FreePort();
        service.Connect();
        WaitFor(() => service.ConnectionState == OzConnectionState.Connected);
        return service;
    }

    /// <summary>
    /// Each user is registered with the manager and given the password "secret", which every login
    /// in these tests uses.
    /// </summary>
    static T User<T>(T user) where T : OzC_NetworkUser_SmtpServer
    {
        user.CreateNewID();
        OzConnectionManager.Instance.Add(user);
        user.Password = "secret";
        return user;
    }

    /// <summary>
    /// Skips SMTP and queues a delivery task directly in the user's inbox. ToAddress is the bare
    /// user name, for example "carol". The IMAP envelope test shows this name as "carol@localhost",
    /// and shows the text as the subject.
    /// </summary>
    static void InInbox(OzC user, string text)
    {
        user.Msg.Qm.In.Add(new OzMessageDeliveryTask(new OzMessage { FromAddress = "alice@example.org", ToAddress = user.Name, Text = text }));
    }

    [Fact]
    public void MailSubmittedToTheSmtpServiceLandsInTheAddressedUsersInbox()
    {
        var bob = User(new OzC_NetworkUser_Pop3Server("bob"));
        var smtp = Listening(new OzSrv_Email_SMTP());
        try
        {
            var mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse("alice@example.org"));
            mail.To.Add(MailboxAddress.Parse("bob@localhost"));
            mail.Subject = "hi";
            mail.Body = new TextPart("plain") { Text = "hello" };
            using (var client = new SmtpClient())
            {
                client.Connect("127.0.0.1", smtp.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
                client.Send(mail);
                client.Disconnect(true);
            }

            // With authentication off the service takes the mail as its default user, and the
            // recipient that names a user gets the message without a route.
            WaitFor(() => bob.Msg.Qm.In.Select().Query().Count == 1);
            // Subject "hi" and body "hello" are stored as one text, joined by a space: "hi hello".
            OzMessage message = bob.Msg.Qm.In.Select().Query()[0].Message;
            Assert.Equal(("alice@example.org", "bob@localhost", "hi hello"), (message.FromAddress, message.ToAddress, message.Text));
        }
        finally
        {
            smtp.Disconnect();
        }
    }

    [Fact]
    public void Pop3UserRetrievesItsInboxAndAWrongPasswordIsRefused()
    {
        var bob = User(new OzC_NetworkUser_Pop3Server("bob"));
        InInbox(bob, "hello bob");
        var pop3 = Listening(new OzSrv_Email_POP3());
        try
        {
            // The refused client sits in its own using block, so its connection is closed before
            // the valid login.
            using (var refused = new Pop3Client())
            {
                refused.Connect("127.0.0.1", pop3.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
                Assert.Throws<AuthenticationException>(() => refused.Authenticate("bob", "wrong"));
            }
            using var client = new Pop3Client();
            client.Connect("127.0.0.1", pop3.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
            client.Authenticate("bob", "secret");
            // The one message is the one queued by InInbox.
            Assert.Equal(1, client.Count);
            MimeMessage mail = client.GetMessage(0);
            Assert.Equal(("hello bob", "alice@example.org"), (mail.TextBody.Trim(), mail.From.Mailboxes.Single().Address));
            client.Disconnect(true);
        }
        finally
        {
            pop3.Disconnect();
        }
    }

    [Fact]
    public void ImapUserFetchesTheEnvelopeSizeAndBodyOfItsInboxMessage()
    {
        var carol = User(new OzC_NetworkUser_ImapServer("carol"));
        InInbox(carol, "hello carol");
        var imap = Listening(new OzSrv_Email_Imap());
        try
        {
            using var client = new ImapClient();
            client.Connect("127.0.0.1", imap.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
            client.Authenticate("carol", "secret");
            client.Inbox.Open(FolderAccess.ReadWrite);
            Assert.Equal(1, client.Inbox.Count);

            // The index range 0..0 fetches only the first message, so Single holds.
            IMessageSummary summary = client.Inbox.Fetch(0, 0, MessageSummaryItems.Envelope | MessageSummaryItems.Size | MessageSummaryItems.Flags).Single();
            Assert.Equal("hello carol", summary.Envelope.Subject);
            Assert.Equal("alice@example.org", summary.Envelope.From.Mailboxes.Single().Address);
            Assert.Equal("carol@localhost", summary.Envelope.To.Mailboxes.Single().Address);
            Assert.True(summary.Size > 0);
            Assert.Equal("hello carol", client.Inbox.GetMessage(0).TextBody.Trim());
            client.Disconnect(true);
        }
        finally
        {
            imap.Disconnect();
        }
    }

    [Fact]
    public void ImapUserDownloadsItsMessageInChunks()
    {
        var carol = User(new OzC_NetworkUser_ImapServer("carol"));
        InInbox(carol, "hello carol");
        var imap = Listening(new OzSrv_Email_Imap());
        try
        {
            using var client = new ImapClient();
            client.Connect("127.0.0.1", imap.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
            client.Authenticate("carol", "secret");
            client.Inbox.Open(FolderAccess.ReadWrite);

            // A chunk is an origin and an octet count: "<2.3>" of the body "hello carol" is "llo".
            using (var chunk = client.Inbox.GetStream(0, "TEXT", 2, 3))
                Assert.Equal("llo", new StreamReader(chunk).ReadToEnd());
            // Disconnect(true) sends LOGOUT before the service is stopped in finally.
            client.Disconnect(true);
        }
        finally
        {
            imap.Disconnect();
        }
    }

    [Fact]
    public void ImapSearchWithOrAfterAnotherTermTakesTheTwoTermsAfterTheOr()
    {
        var carol = User(new OzC_NetworkUser_ImapServer("carol"));
        InInbox(carol, "hello carol");
        var imap = Listening(new OzSrv_Email_Imap());
        try
        {
            using var client = new ImapClient();
            client.Connect("127.0.0.1", imap.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
            client.Authenticate("carol", "secret");
            client.Inbox.Open(FolderAccess.ReadWrite);

            // "UNSEEN OR FROM alice FROM nobody" is UNSEEN and (FROM alice or FROM nobody).
            var found = client.Inbox.Search(SearchQuery.NotSeen.And(SearchQuery.FromContains("alice").Or(SearchQuery.FromContains("nobody"))));
            // The queued message is unseen and from alice, so it matches. If the query were read
            // as (UNSEEN or FROM alice) and FROM nobody, nothing would match.
            Assert.Single(found);
            client.Disconnect(true);
        }
        finally
        {
            imap.Disconnect();
        }
    }

    [Fact]
    public void HtmlOnlyMailSubmittedToTheSmtpServiceKeepsItsTextAsPlainText()
    {
        var bob = User(new OzC_NetworkUser_Pop3Server("bob"));
        var smtp = Listening(new OzSrv_Email_SMTP());
        try
        {
            var mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse("alice@example.org"));
            mail.To.Add(MailboxAddress.Parse("bob@localhost"));
            mail.Subject = "hi";
            // The body is HTML only, with no plain text part; the test expects the tags to be
            // dropped from the stored text.
            mail.Body = new TextPart("html") { Text = "<p>hello</p>" };
            using (var client = new SmtpClient())
            {
                client.Connect("127.0.0.1", smtp.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
                client.Send(mail);
                client.Disconnect(true);
            }

            WaitFor(() => bob.Msg.Qm.In.Select().Query().Count == 1);
            // The subject "hi" and the text "hello" taken from "<p>hello</p>" give "hi hello".
            Assert.Equal("hi hello", bob.Msg.Qm.In.Select().Query()[0].Message.Text);
        }
        finally
        {
            smtp.Disconnect();
        }
    }

    // Where the routes take the SMTP user's messages.
    class Phone : OzC
    {
        /// <summary>
        /// Set on the delivery thread and read by the WaitFor poll in the test; it holds the latest
        /// task routed here.
        /// </summary>
        public OzMessageDeliveryTask Got;
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            Got = task;
            return OzProcResult.Success;
        }
    }

    [Fact]
    public void ToAddressTurnedIntoAPhoneNumberIsRoutedOnWithTheSubjectAndBodyAsText()
    {
        var service = new OzSrv_Email_SMTP();
        service.Conf_P_EmailSmtpServer.EmailRecipeintType = OzEnumEmailRecipientType.ConvertToAddressToPhoneNumber;
        service.Conf_P_EmailSmtpServer.UseInternationalPhoneNumberPrefix = true;
        var smtp = Listening(service);
        var phone = new Phone { Name = "phone" };
        OzConnectionManager.Instance.Add(phone);
        phone.Connect();
        // With authentication off the service takes every mail as its own user.
        var smtpUser = OzConnectionManager.Instance.Select().Query().OfType<OzC_NetworkUser_SmtpServer>().Single();
        // The rule manager's constructor is not public. The rule "out" moves messages from the
        // SMTP user to the phone, and UpdateCache makes the router use these rules.
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("out", smtpUser, phone, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        try
        {
            var mail = new MimeMessage();
            mail.From.Add(MailboxAddress.Parse("alice@example.org"));
            mail.To.Add(MailboxAddress.Parse("36201234567@sms.example.org"));
            mail.Subject = "Meeting";
            mail.Body = new TextPart("plain") { Text = "at noon" };
            using (var client = new SmtpClient())
            {
                client.Connect("127.0.0.1", smtp.Conf_Srv_NetworkService.Port, SecureSocketOptions.None);
                client.Send(mail);
                client.Disconnect(true);
            }

            WaitFor(() => phone.Got != null);
            // The subject "Meeting" and the body "at noon" are joined as "Meeting at noon".
            Assert.Equal(("+36201234567", "Meeting at noon"), (phone.Got.Message.ToAddress, phone.Got.Message.Text));
        }
        finally
        {
            smtp.Disconnect();
        }
    }

    [Fact]
    public void SmtpServiceReadBackFromItsStoreStillAddsThePlusSign()
    {
        var stored = new OzSrv_Email_SMTP();
        stored.Conf_P_EmailSmtpServer.UseInternationalPhoneNumberPrefix = true;
        // A serialize and deserialize round trip through bytes, as the service would be read back
        // from its store.
        var service = (OzSrv_Email_SMTP)OzSerialize.Deserialize_Env_FromBytes(OzSerialize.Serialize_Env_ToBytes(stored), false, null, out _);

        Assert.True(service.Conf_P_EmailSmtpServer.UseInternationalPhoneNumberPrefix);
    }

    [Fact]
    public void StoppingTheSmtpServiceLeavesTheCpuAsyncJobOfItsTimersNumberScheduled()
    {
        // The service's cleanup timer is numbered on the CPU sync thread; the job that has the
        // same number on the CPU async thread (the Scheduler's once-a-minute call in the program)
        // must not be the one taken out when the service stops.
        var smtp = Listening(new OzSrv_Email_SMTP());
        // The private `hbe` field holds the service's cleanup timer entry.
        var timer = (OzHeartBeatEntry)typeof(OzSrv_NetworkBase).GetField("hbe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(smtp);
        OzThreadModule async = OzFeatureBackground.Instance.BackgroundThreadCPUAsync;
        var fillers = new List<OzHeartBeatEntry>();
        // Adds no-op filler jobs, one hour out, to the async thread until one of them carries the
        // same PostMessageId as the timer.
        while (!async.GetScheduledListCopy().Any(j => j.PostMessageId == timer.PostMessageId))
            fillers.Add(async.Schedule("EmailServerTests/filler", () => { }, TimeSpan.FromHours(1)));
        OzHeartBeatEntry sameNumber = async.GetScheduledListCopy().Single(j => j.PostMessageId == timer.PostMessageId);
        try
        {
            // Stopping the service has to remove the timer from the sync thread and leave the
            // async job with that number alone.
            smtp.Disconnect();

            Assert.Contains(sameNumber, async.GetScheduledListCopy());
            Assert.DoesNotContain(timer, OzFeatureBackground.Instance.BackgroundThreadCPUSync.GetScheduledListCopy());
        }
        finally
        {
            // The fillers are taken out again so that they do not stay on the shared async thread.
            fillers.ForEach(async.Unschedule);
        }
    }

    [Fact]
    public void SmtpServiceWithSmtpAuthenticationRefusesMailBeforeLoginAndAWrongPassword()
    {
        // dave is the account whose login the SMTP service checks, with the password "secret".
        User(new OzC_NetworkUser_SmtpServer("dave"));
        var service = new OzSrv_Email_SMTP();
        service.Conf_P_EmailSmtpServer.SMTPAuthenticationMethod = OzConf_P_EmailSmtpServer.AuthMode.SMTP;
        var smtp = Listening(service);
        try
        {
            // Raw TCP is used so that the SMTP reply codes can be read one line at a time.
            using var tcp = new TcpClient("127.0.0.1", smtp.Conf_Srv_NetworkService.Port);
            using var reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
            using var writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            // Sends one command line and returns the single reply line, which is enough for the
            // short replies checked here.
            string Say(string line) { writer.WriteLine(line); return reader.ReadLine(); }
            // SASL PLAIN encodes an empty authorization identity, a NUL, the user, a NUL and the
            // password, then base64.
            static string Plain(string user, string password) => Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + password));

            // 220 is the greeting. MAIL is refused with 530 before AUTH, and a wrong password gets
            // 530 too. The right password gets 235, and only after that is MAIL accepted with 250.
            Assert.StartsWith("220 ", reader.ReadLine());
            Assert.StartsWith("250 ", Say("HELO client"));
            Assert.StartsWith("530 ", Say("MAIL FROM:<alice@example.org>"));
            Assert.StartsWith("530 ", Say("AUTH PLAIN " + Plain("dave", "wrong")));
            Assert.StartsWith("235 ", Say("AUTH PLAIN " + Plain("dave", "secret")));
            Assert.StartsWith("250 ", Say("MAIL FROM:<alice@example.org>"));
        }
        finally
        {
            smtp.Disconnect();
        }
    }
}
