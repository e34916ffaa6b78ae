/*
 * Drives the program's SMTP, POP3 and IMAP client connections against servers on the loopback
 * address. SMTP tests start an aiosmtpd process and parse the message it prints back into a
 * MimeKit message. POP3 and IMAP tests use the in-process LineServer, which answers each command
 * line through a reply function and records every line it received. Each test gets a fresh
 * connection manager from the constructor, adds and starts a connection, and then either calls In
 * directly or waits for the connection's own polling to reach Capture's submit handler. Mailbox
 * user names carry a random suffix because the clients keep the UIDs they have processed on disk
 * between runs.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The e-mail client connections (095) against servers on 127.0.0.1: the SMTP client hands a
/// routed message to an SMTP server (Debian's python3-aiosmtpd), the POP3 and IMAP clients turn
/// the mail of a mailbox into messages (small POP3/IMAP responders in this file).
/// </summary>
[Collection("Connection manager")]
public class EmailClientTests
{
    /// <summary>
    /// One complete mail with CRLF line ends and a phone number as its Subject, for tests that take
    /// the recipient from the subject. The blank line that ends its headers is where the IMAP
    /// responder cuts a HEADER fetch.
    /// </summary>
    const string Mail = "From: Alice <alice@example.org>\r\nTo: bob@example.org\r\nSubject: +36201234567\r\n" +
        "Date: Mon, 2 May 2016 21:17:54 +0200\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nHello from the mailbox\r\n";

    /// <summary>
    /// Before every test, a new manager built with its non-public constructor replaces the private
    /// static _instance, so connections added by one test are not seen by the next; the shared
    /// xUnit collection keeps the classes that swap this singleton from running in parallel.
    /// </summary>
    public EmailClientTests()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
    }

    [Fact]
    public async Task SmtpClientSendsARoutedMessageAsAnEmail()
    {
        // The port was free when FreePort checked it; the aiosmtpd process is then told to bind
        // it.
        int port = FreePort();
        // -u makes Python's stdout unbuffered, so each printed line reaches OutputDataReceived at
        // once; -l sets the listen address.
        using var smtpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true });
        var output = new StringBuilder();
        // Lines arrive on another thread, so appending to the builder and reading it share one
        // lock.
        smtpd.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        smtpd.BeginOutputReadLine();
        // Waits up to about 10 s for the server to accept connections before the client is
        // started.
        WaitForPort(port);
        try
        {
            var c = new OzC_EmailClient_SMTP { Name = "smtp_test" };
            c.ConfigOfConnection.SMTPServer.Host = "127.0.0.1";
            c.ConfigOfConnection.SMTPServer.Port = port;
            c.ConfigOfConnection.AddressFrom.FromEmail = "gateway@example.org";
            // The connection is added to the manager and started before In is called on it.
            OzConnectionManager.Instance.Add(c);
            c.Start();
            var message = new OzMessage { ToAddress = "bob@example.org", FromAddress = "+36201111111", Text = "Hello by e-mail" };
            message.Tags.AddTag("Subject", "Greeting");

            // Calling In directly bypasses routing; the test expects Accepted for a mail the
            // server took.
            Assert.Equal(OzProcResult.Accepted, c.In(new OzMessageDeliveryTask(message)));

            MimeMessage mail = null;
            // Checks the captured output every 100 ms, at most 40 times (about 4 s), until a whole
            // message has been printed; the loop's increment both counts and awaits the delay.
            for (int i = 0; i < 40 && mail == null; i++, await Task.Delay(100))
                lock (output)
                    if (output.ToString().Contains("END MESSAGE"))
                    {
                        string text = output.ToString();
                        // The mail starts on the line after the MESSAGE FOLLOWS banner and ends
                        // just before the END banner, so start is the index one past the newline
                        // that follows the banner.
                        int start = text.IndexOf('\n', text.IndexOf("MESSAGE FOLLOWS")) + 1;
                        mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(text[start..text.IndexOf("------------ END")])));
                    }
            Assert.NotNull(mail);
            Assert.Equal("Greeting", mail.Subject);
            Assert.Equal("bob@example.org", mail.To.Mailboxes.Single().Address);
            Assert.Equal("gateway@example.org", mail.From.Mailboxes.Single().Address);
            // The body may come out as text or as HTML, so both are searched.
            Assert.Contains("Hello by e-mail", mail.TextBody ?? mail.HtmlBody);
        }
        finally
        {
            // The kill sits in finally so the server process does not outlive a failed assertion.
            smtpd.Kill();
        }
    }

    /// <summary>
    /// Mail the SMTP server took is an accepted submit at once (it was rejected and resent); a
    /// send to a port where no server listens is rejected at once (it waited for the 60 s timeout).
    /// </summary>
    [Fact]
    public void SmtpClientReportsTheSubmitOfEachRoutedMessageAtOnce()
    {
        int port = FreePort();
        using var smtpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true });
        var output = new StringBuilder();
        smtpd.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        smtpd.BeginOutputReadLine();
        WaitForPort(port);
        try
        {
            var c = new OzC_EmailClient_SMTP { Name = "smtp_reports" };
            c.ConfigOfConnection.SMTPServer.Host = "127.0.0.1";
            c.ConfigOfConnection.SMTPServer.Port = port;
            c.ConfigOfConnection.AddressFrom.FromEmail = "gateway@example.org";
            // Messages the returned phone sends out are expected to reach c; its Accepted and
            // Rejected lists collect the submit reports that the test counts.
            var phone = AppConnectionTests.RouteThrough(c);

            // Two messages go out; both must be reported accepted, and the server must have
            // printed two END MESSAGE banners.
            foreach (string text in new[] { "first", "second" })
                phone.Msg.Out(new OzMessageDeliveryTask(new OzMessage(phone.ID, "+36201111111", null, "bob@example.org", text)));
            AppConnectionTests.WaitFor(() => phone.Accepted.Count == 2);
            Assert.Empty(phone.Rejected);
            lock (output)
                Assert.Equal(2, Regex.Matches(output.ToString(), "END MESSAGE").Count);

            // Pointing the running connection at a fresh free port leaves nothing listening there,
            // so the third send fails and must show up as exactly one rejected report.
            c.ConfigOfConnection.SMTPServer.Port = FreePort();
            phone.Msg.Out(new OzMessageDeliveryTask(new OzMessage(phone.ID, "+36201111111", null, "bob@example.org", "third")));
            AppConnectionTests.WaitFor(() => phone.Rejected.Count == 1);
            // The connection is disconnected before the server process is killed in finally.
            c.Disconnect();
        }
        finally
        {
            smtpd.Kill();
        }
    }

    [Fact]
    public void Pop3ClientTurnsTheMailOfTheMailboxIntoAMessage()
    {
        // The responder holds the single mail and records every command the client sends.
        using var server = Pop3Server(Mail);
        var c = new OzC_EmailClient_POP3 { Name = "pop3_test" };
        c.ConfigOfImpl.POP3Server.Host = "127.0.0.1";
        c.ConfigOfImpl.POP3Server.Port = server.Port;
        // A mailbox of its own each run: the client keeps the UIDs it has processed on disk.
        string user = "bob" + Guid.NewGuid().ToString("N")[..6];
        c.ConfigOfImpl.POP3Server.Username = user;
        c.ConfigOfImpl.POP3Server.Password = "secret";
        // With this option the phone number in the Subject becomes the message's recipient, which
        // the assertions below check.
        c.ConfigOfImpl.Recipient.UseRecipientInEmailSubject = true;
        // The connection is added and started here; its messages are collected rather than routed.
        List<OzMessage> received = Capture(c);

        // Connect starts the polling engine, which fetches the mailbox on its own; WaitFor only
        // waits up to about 10 s for the first message.
        c.Connect();
        WaitFor(received);

        OzMessage m = Assert.Single(received);
        Assert.Equal("+36201234567", m.ToAddress);
        Assert.Equal("alice@example.org", m.FromAddress);
        Assert.Equal("Hello from the mailbox", m.Text.Trim());
        // Received holds each command line as sent, so exact USER and PASS lines show that the
        // configured credentials were used.
        Assert.Contains("USER " + user, server.Received);
        Assert.Contains("PASS secret", server.Received);
        c.Disconnect();
        c.Dispose();
    }

    [Fact]
    public void ChatMailClientHandsTheMailToTheSendersChatFriendAsAChatMessage()
    {
        using var server = Pop3Server(Mail);
        // The random name also serves as the mailbox user, so every run starts with no stored
        // UIDs.
        var c = new OzC_ChatMail_POP3 { Name = "chatmail" + Guid.NewGuid().ToString("N")[..6] };
        c.ConfigOfImpl.POP3Server.Host = "127.0.0.1";
        c.ConfigOfImpl.POP3Server.Port = server.Port;
        c.ConfigOfImpl.POP3Server.Username = c.Name;
        c.ConfigOfImpl.POP3Server.Password = "secret";
        // The chat friend of the mail's sender, online on this station.
        var friend = new OzFriend("bob@localhost", "bob@localhost", OzFeatureMyComputer.StationID);
        // Friend1 ties this connection to the mail's sender address and Friend2 is the local chat
        // user; the availability record marks Friend2 as present on this station.
        var friendship = new OzFriendship { Friend1 = new OzFriend(c.ID, "alice@example.org", OzFeatureMyComputer.StationID), Friend2 = friend };
        var availability = new OzAvailability { ConnectionID = friend.ConnectionID, Address = friend.Address, StationID = friend.StationID };
        OzFriendshipManagerOfClient.Instance.Add(friendship);
        OzAvailabilityManagerOfClient.Instance.Add(availability);
        var sent = new List<(string To, OzPDU_U2U Pdu)>();
        // The interceptor records the target and the PDU of every chat send and returns true; the
        // test expects exactly one send.
        Func<string, string, string, OzPDU_U2U, bool> take = (key, from, to, pdu) => { lock (sent) sent.Add((to, pdu)); return true; };
        OzChatClient.Instance.RegisterSendInterceptor(take);
        try
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
            // Waits up to about 10 s for the first intercepted send.
            for (int i = 0; i < 100 && sent.Count == 0; i++)
                Thread.Sleep(100);

            var (to, pdu) = Assert.Single(sent);
            // The target is the friend's address with "@" and the station ID appended.
            Assert.Equal("bob@localhost@" + OzFeatureMyComputer.StationID, to);
            var chat = Assert.IsType<OzPDU_U2U_ChatMessage>(pdu);
            Assert.Equal("alice@example.org", chat.FromAddress);
            Assert.Contains("Hello from the mailbox", chat.Text);
        }
        finally
        {
            // Cleanup undoes every registration made on the shared singletons, so later tests see
            // them without this friendship, availability or interceptor.
            OzChatClient.Instance.UnRegisterSendInterceptor(take);
            OzFriendshipManagerOfClient.Instance.Remove(friendship);
            OzAvailabilityManagerOfClient.Instance.Remove(availability);
            c.Disconnect();
            c.Dispose();
        }
    }

    /// <summary>
    /// A message a mail client hands to a local user (admin) is accepted there: the user's chat
    /// conversation host has no chat account on the local domain and leaves the report alone.
    /// </summary>
    [Fact]
    public void SubmitAcceptedAtALocalUserIsLeftToNormalHandlingByItsConversationHost()
    {
        // A random user name keeps the data directory of each run apart.
        var user = new OzC_HttpUser { Username = "host" + Guid.NewGuid().ToString("N")[..6] };
        // Setting the ID to NameAtDomain makes the user's ID the value that the message below
        // carries as its addresses.
        user.ID = user.NameAtDomain;
        // Powers are initialised before the conversation host power is created on the user.
        user.InitPowers();
        user.CreatePower(typeof(OzPowerChat_ConversationHost));
        var task = new OzMessageDeliveryTask(new OzMessage("pop3@localhost", "alice@example.org", user.ID, user.ID, "hello"));
        try
        {
            // SubmitAcceptedIntercepted is non-public, so it is invoked through reflection on the
            // user's messaging power; the call must return false.
            Assert.False((bool)typeof(OzPowerMessaging).GetMethod("SubmitAcceptedIntercepted", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(user.Msg, new object[] { task })!);
        }
        finally
        {
            // The power host writes a data directory to disk. It is deleted, and any error is
            // ignored so it cannot replace the assertion's outcome.
            try { Directory.Delete(user.PowerHost.DataDir, true); } catch { }
        }
    }

    [Fact]
    public void ImapClientTurnsTheMailOfTheInboxIntoAMessage()
    {
        // The untagged reply for non-body fetches: sequence number 1 with UID 7 and an empty flag
        // list.
        string fetch = "* 1 FETCH (UID 7 FLAGS ())";
        using var server = new LineServer((line, w) =>
        {
            string[] p = line.Split(' ');
            // The tag is the first word and the command is the second word, or two words for UID
            // commands; for example, "A5 UID FETCH 7 (BODY.PEEK[])" gives tag A5 and command "UID
            // FETCH".
            string tag = p[0], cmd = (p[1] == "UID" ? "UID " + p[2] : p[1]).ToUpperInvariant();
            switch (cmd)
            {
                case "CAPABILITY": return "* CAPABILITY IMAP4rev1\r\n" + tag + " OK done";
                case "LOGIN": return tag + " OK logged in";
                case "LIST": return "* LIST (\\HasNoChildren) \"/\" INBOX\r\n" + tag + " OK done";
                case "SELECT": case "EXAMINE":
                    // Mailbox state: one message, UIDVALIDITY 3 and UIDNEXT 8, so the only UID in
                    // use is 7.
                    return "* 1 EXISTS\r\n* 0 RECENT\r\n* FLAGS (\\Seen \\Deleted)\r\n* OK [UIDVALIDITY 3] ok\r\n* OK [UIDNEXT 8] ok\r\n" + tag + " OK [READ-WRITE] done";
                case "FETCH": return fetch + "\r\n" + tag + " OK done";
                // Every UID SEARCH answers with UID 7, whatever its criteria.
                case "UID SEARCH": return "* SEARCH 7\r\n" + tag + " OK done";
                case "UID FETCH":
                    // A HEADER fetch gets the mail up to and including the blank line, which is
                    // why 4 is added for CRLFCRLF; any other body fetch gets the whole mail.
                    string part = line.Contains("HEADER") ? "HEADER" : "", data = part == "" ? Mail : Mail[..(Mail.IndexOf("\r\n\r\n") + 4)];
                    // The literal size in braces is the UTF-8 byte count of the data, as the
                    // protocol counts octets; fetches without BODY get only the flags line.
                    return line.Contains("BODY") ? "* 1 FETCH (UID 7 BODY[" + part + "] {" + Encoding.UTF8.GetByteCount(data) + "}\r\n" + data + ")\r\n" + tag + " OK done" : fetch + "\r\n" + tag + " OK done";
                // Setting Close makes the session loop stop reading once this reply has been sent.
                case "LOGOUT": w.Close = true; return "* BYE\r\n" + tag + " OK bye";
                // Any other command, such as NOOP, just succeeds.
                default: return tag + " OK done";
            }
        }, "* OK IMAP4rev1 ready");
        var c = new OzC_EmailClient_IMAP { Name = "imap_test" };
        c.ConfigOfImpl.IMAPServerDetails.Host = "127.0.0.1";
        c.ConfigOfImpl.IMAPServerDetails.Port = server.Port;
        // No TLS, because the responder speaks plain text.
        c.ConfigOfImpl.IMAPServerDetails.Security = OzConf_EmailClient_IMAPServerDetails.SecurityType.None;
        // A mailbox of its own each run: the client keeps the last UID it has processed on disk.
        string user = "carol" + Guid.NewGuid().ToString("N")[..6];
        c.ConfigOfImpl.IMAPServerDetails.Username = user;
        c.ConfigOfImpl.IMAPServerDetails.Password = (OzPassword)"secret";
        // With the To header not used, every mail goes to the default recipient, and the Subject
        // stays as a tag, as the assertions below check.
        c.ConfigOfImpl.Recipient.DefaultRecipient = "+36209999999";
        c.ConfigOfImpl.Recipient.UseRecipientInEmailTo = false;
        List<OzMessage> received = Capture(c);

        c.Connect();
        WaitFor(received);

        OzMessage m = Assert.Single(received);
        Assert.Equal("+36209999999", m.ToAddress);
        Assert.Equal("alice@example.org", m.FromAddress);
        Assert.Equal("+36201234567", m.Tags.GetTag("Subject"));
        Assert.Equal("Hello from the mailbox", m.Text.Trim());
        // The login line carries the user and the password as plain words.
        Assert.Contains(server.Received, l => l.Contains("LOGIN " + user + " secret"));
        c.Disconnect();
        c.Dispose();
    }

    [Fact]
    public void SmtpClientMailsANonEmailRecipientToItsConfiguredAddressAndRejectsItWithoutOne()
    {
        // Nothing listens on the port: the send fails, the recipient rule has run before it.
        var c = new OzC_EmailClient_SMTP { Name = "smtp_rules" };
        c.ConfigOfConnection.SMTPServer.Host = "127.0.0.1";
        c.ConfigOfConnection.SMTPServer.Port = FreePort();
        // ToEmail is the address that receives a message whose recipient is not an e-mail address.
        c.ConfigOfConnection.AddressTo.ToEmail = "office@example.org";
        OzConnectionManager.Instance.Add(c);
        c.Start();

        var toNumber = new OzMessage { ToAddress = "+36201234567", Text = "Hi" };
        // The result of In is ignored: the send fails with no listener, but the recipient rule has
        // already rewritten ToAddress on the same message object.
        c.In(new OzMessageDeliveryTask(toNumber));
        Assert.Equal("office@example.org", toNumber.ToAddress);

        // With ToEmail empty, a phone-number recipient must be Failed and its ToAddress left
        // unchanged.
        c.ConfigOfConnection.AddressTo.ToEmail = "";
        var rejected = new OzMessageDeliveryTask(new OzMessage { ToAddress = "+36201234567", Text = "Hi" });
        Assert.Equal(OzProcResult.Failed, c.In(rejected));
        Assert.Equal("+36201234567", rejected.Message.ToAddress);
        c.Dispose();
    }

    [Fact]
    public void Pop3ClientSendsToEachAddressOfTheSubjectAndSkipsMailFromSendersNotInItsFilter()
    {
        // Two numbers separated by ";" in the Subject should produce one message for each.
        string mail = Mail.Replace("Subject: +36201234567", "Subject: +36201111111;+36202222222");
        using var server = Pop3Server(mail);
        var c = new OzC_EmailClient_POP3 { Name = "pop3_rules" };
        c.ConfigOfImpl.POP3Server.Host = "127.0.0.1";
        c.ConfigOfImpl.POP3Server.Port = server.Port;
        c.ConfigOfImpl.POP3Server.Username = "dave" + Guid.NewGuid().ToString("N")[..6];
        c.ConfigOfImpl.Recipient.UseRecipientInEmailSubject = true;
        List<OzMessage> received = Capture(c);

        c.Connect();
        WaitFor(received);
        // The extra wait lets the second message arrive after the first; the addresses are sorted
        // because the two may come in either order.
        Thread.Sleep(300);
        Assert.Equal(new[] { "+36201111111", "+36202222222" }, received.Select(m => m.ToAddress).OrderBy(a => a));

        // Only mail from a listed sender passes; the next poll (the polling engine polls every 10 s)
        // reads the mail again as a new mailbox user.
        received.Clear();
        // The filter lists senders separated by ";" and leaves out the mail's actual sender.
        c.ConfigOfImpl.Filters.FilterFromEmailAddresses = "carol@example.org;dave@example.org";
        // A new user name has no stored UIDs, so the mail is read again; an empty result then
        // comes from the filter and not from the mail being skipped as already seen.
        c.ConfigOfImpl.POP3Server.Username = "dave" + Guid.NewGuid().ToString("N")[..6];
        c.Disconnect();
        c.Connect();
        // The first session's QUIT is already recorded, so a second QUIT marks the end of the
        // filtered session; the wait goes up to 20 s because polling runs every 10 s.
        for (int i = 0; i < 200 && server.Received.Count(l => l.StartsWith("QUIT")) < 2; i++)
            Thread.Sleep(100);
        Assert.Equal(2, server.Received.Count(l => l.StartsWith("QUIT")));
        Assert.Empty(received);
        c.Disconnect();
        c.Dispose();
    }

    /// <summary>A mail the server cannot hand over is neither forwarded nor deleted as a handled one.</summary>
    [Fact]
    public void Pop3ClientLeavesAMailThatCannotBeRetrievedOnTheServer()
    {
        using var server = new LineServer((line, w) =>
        {
            string[] p = line.Split(' ');
            switch (p[0].ToUpperInvariant())
            {
                // UIDL with an argument answers for that message alone; without one, it answers
                // with a multi-line list ended by ".".
                case "UIDL": return p.Length > 1 ? "+OK " + p[1] + " uid-" + p[1] : "+OK\r\n1 uid-1\r\n2 uid-2\r\n.";
                // STAT reports two messages and their total size (the mail is ASCII, so characters
                // count as octets).
                case "STAT": return "+OK 2 " + 2 * Mail.Length;
                case "LIST": return p.Length > 1 ? "+OK " + p[1] + " " + Mail.Length : "+OK\r\n1 " + Mail.Length + "\r\n2 " + Mail.Length + "\r\n.";
                // Only message 1 can be retrieved; RETR 2 gets -ERR.
                case "RETR": return p[1] == "1" ? "+OK\r\n" + Mail + "." : "-ERR no such message";
                // CAPA is refused, so the client falls back to the basic commands handled here.
                case "CAPA": return "-ERR";
                case "QUIT": w.Close = true; return "+OK bye";
                default: return "+OK";
            }
        }, "+OK POP3 ready");
        var c = new OzC_EmailClient_POP3 { Name = "pop3_retr" };
        c.ConfigOfImpl.POP3Server.Host = "127.0.0.1";
        c.ConfigOfImpl.POP3Server.Port = server.Port;
        c.ConfigOfImpl.POP3Server.Username = "erin" + Guid.NewGuid().ToString("N")[..6];
        c.ConfigOfImpl.Recipient.UseRecipientInEmailSubject = true;
        // Filtered deletion sends DELE only for mails the client handled, so message 1 alone is
        // deleted and the unretrievable message 2 is not.
        c.ConfigOfImpl.DeleteDownloadedEmails = OzConf_EmailClient_POP3.DeleteType.Filtered;
        List<OzMessage> received = Capture(c);

        c.Connect();
        // Waits up to about 10 s for the session to end with QUIT.
        for (int i = 0; i < 100 && !server.Received.Contains("QUIT"); i++)
            Thread.Sleep(100);
        Assert.Contains("RETR 2", server.Received);
        // Only the retrievable mail becomes a message.
        Assert.Single(received);
        Assert.Equal(new[] { "DELE 1" }, server.Received.Where(l => l.StartsWith("DELE")));
        c.Disconnect();
        c.Dispose();
    }

    /// <summary>The messages the connection hands to messaging (kept here, not routed).</summary>
    static List<OzMessage> Capture(OzC c)
    {
        // The connection must be in the manager and started before its messaging power raises
        // submit requests.
        OzConnectionManager.Instance.Add(c);
        c.Start();
        var list = new List<OzMessage>();
        // Each submitted message is stored under the list's lock and the request's Item2.Value is
        // set to true, so nothing reaches routing.
        c.Msg.OnSubmitRequest += (s, e) => { lock (list) list.Add(e.Item1.Message); e.Item2.Value = true; };
        return list;
    }

    /// <summary>A POP3 mailbox holding one mail.</summary>
    static LineServer Pop3Server(string mail) => new LineServer((line, w) =>
    {
        string[] p = line.Split(' ');
        switch (p[0].ToUpperInvariant())
        {
            // A single mailbox entry with UID uid-1; the bare forms are multi-line replies ended
            // by ".".
            case "UIDL": return p.Length > 1 ? "+OK 1 uid-1" : "+OK\r\n1 uid-1\r\n.";
            case "STAT": return "+OK 1 " + mail.Length;
            case "LIST": return p.Length > 1 ? "+OK 1 " + mail.Length : "+OK\r\n1 " + mail.Length + "\r\n.";
            // The mail is sent followed by the "." terminator line. It ends in CRLF, so the
            // terminator starts a line of its own; no dot-stuffing is done, so the mail must have
            // no line that begins with ".".
            case "RETR": return "+OK\r\n" + mail + ".";
            case "CAPA": return "-ERR";
            // QUIT ends the session after the farewell reply.
            case "QUIT": w.Close = true; return "+OK bye";
            default: return "+OK";
        }
    }, "+OK POP3 ready");

    /// <summary>The connection's polling engine polls the mailbox on its own.</summary>
    static void WaitFor(List<OzMessage> received)
    {
        // Waits up to 100 × 100 ms, about 10 s, and returns without failing, leaving the check to
        // the assertions that follow.
        for (int i = 0; i < 100 && received.Count == 0; i++)
            Thread.Sleep(100);
    }

    static int FreePort()
    {
        // Port 0 lets the OS pick a free port; stopping the listener releases it for the server
        // under test.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void WaitForPort(int port)
    {
        // Tries to connect up to 100 times at 100 ms intervals; the first success closes the probe
        // and returns, and after about 10 s it gives up without an error.
        for (int i = 0; i < 100; i++)
        {
            try { using var t = new TcpClient("127.0.0.1", port); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    /// <summary>A line-based mail server on 127.0.0.1 answering each command line with the reply given.</summary>
    sealed class LineServer : IDisposable
    {
        /// <summary>
        /// The reply function sets Close to end the current session after its reply has been sent.
        /// </summary>
        public class Writer { public bool Close; }
        /// <summary>
        /// Bound to port 0, so Port reports whatever port the OS assigned once the listener has
        /// started.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public List<string> Received { get; } = new List<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public LineServer(Func<string, Writer, string> reply, string greeting)
        {
            _listener.Start();
            // One background thread serves clients one after another; a new connection waits until
            // the previous session has ended.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using TcpClient client = _listener.AcceptTcpClient();
                        using var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.UTF8);
                        var w = new Writer();
                        // Each reply gets a final CRLF, so a reply with embedded CRLFs goes out as
                        // several lines.
                        void send(string s) { byte[] b = Encoding.UTF8.GetBytes(s + "\r\n"); stream.Write(b, 0, b.Length); }
                        send(greeting);
                        string line;
                        // The session ends when Close is set or the client closes the stream; the
                        // loop then accepts the next client.
                        while (!w.Close && (line = reader.ReadLine()) != null)
                        {
                            // Tests read Received from their own thread, so every append is made
                            // under the list's lock.
                            lock (Received) Received.Add(line);
                            send(reply(line, w));
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stopping the listener frees the port and ends the serving thread.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }
}
