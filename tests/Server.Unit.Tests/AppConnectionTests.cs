using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Connections that do a job for each message routed to them (start a program, run a PHP script,
/// write a file, upload to FTP): a sender's message is routed to the connection, and what the
/// connection sends back is routed to the sender's side again.
/// </summary>
[Collection("Connection manager")]
public class AppConnectionTests
{
    internal class Phone : OzC
    {
        public readonly List<OzMessage> Got = new List<OzMessage>();
        public readonly List<OzMessage> Accepted = new List<OzMessage>();
        public readonly List<OzMessage> Rejected = new List<OzMessage>();
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            lock (Got) Got.Add(task.Message);
            return OzProcResult.Success;
        }
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            lock (Accepted) Accepted.Add(task.Message);
        }
        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            lock (Rejected) Rejected.Add(task.Message);
        }
    }

    internal static void WaitFor(Func<bool> done, int seconds = 10)
    {
        for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>
    /// The phone's messages go to the connection, and what the connection sends goes to the phone.
    /// </summary>
    internal static Phone RouteThrough(OzC connection)
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var phone = new Phone { Name = "phone" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("to", phone, connection, OzRoutingAction.Move, false, false), new OzRoutingRule("back", connection, phone, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        foreach (var c in new OzC[] { phone, connection })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
        }
        return phone;
    }

    internal static void Send(Phone phone, string text) =>
        phone.Msg.Out(new OzMessageDeliveryTask(new OzMessage(phone.ID, "+36209999999", null, "+36201111111", text)));

    [Fact]
    public void AppStarterStartsTheProgramWithTheMessageAndRepliesWithItsOutput()
    {
        var starter = new OzC_AppStarter { Name = "appstarter" };
        starter.Config.AppPathWithArg = "/bin/echo got $messagetext";
        var phone = RouteThrough(starter);

        Send(phone, "hi it's me");
        WaitFor(() => phone.Got.Count > 0);
        Assert.Equal("got hi it's me", phone.Got[0].Text);
        // The starter accepts the message (else the sender's submit times out and it is resent).
        WaitFor(() => phone.Accepted.Count > 0);
        starter.Disconnect();
    }

    /// <summary>
    /// A message that comes while the program of the one before still runs: the starter waits for
    /// that program and then starts its own (it failed with a null reference or hung for good).
    /// </summary>
    [Fact]
    public void AppStarterAnswersMessagesSentBackToBack()
    {
        string script = Path.Combine(Path.GetTempPath(), "u4slowecho" + Guid.NewGuid().ToString("N")[..6] + ".sh");
        File.WriteAllText(script, "#!/bin/sh\nsleep 0.3\necho got $*\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var starter = new OzC_AppStarter { Name = "appstarter" };
        starter.Config.AppPathWithArg = script + " $messagetext";
        var phone = RouteThrough(starter);

        foreach (string text in new[] { "one", "two", "three" })
            Send(phone, text);
        WaitFor(() => phone.Got.Count == 3);
        Assert.Equal(new[] { "got one", "got three", "got two" }, phone.Got.Select(m => m.Text).OrderBy(t => t));
        starter.Disconnect();
        File.Delete(script);
    }

    // Users of the local domain (admin too) carry the conversation host power but no chat
    // account; the first accepted message must not stop the next.
    [Fact]
    public void AUserWithoutAChatAccountKeepsTakingMessages()
    {
        var user = new Phone { Name = "user" };
        var sender = RouteThrough(user);
        user.PowerHost.InstallPower(typeof(OzPowerChat_ConversationHost));

        Send(sender, "one");
        Send(sender, "two");
        WaitFor(() => user.Got.Count == 2 && sender.Accepted.Count == 2);
    }

    [Fact]
    public void PhpConnectionRunsItsScriptWithTheMessageAndSendsTheReplyItPrints()
    {
        var php = new OzC_PHP { Name = "phptest_" + Guid.NewGuid().ToString("N") };
        php.ConnectionConfig.PathExe = "/usr/bin/php";
        // The script is written to the connection's file when the connection is added.
        php.ConnectionConfig.Script = "<?php $m = json_decode($argv[1], true); echo json_encode(['ToAddress' => $m['FromAddress'], 'Text' => 'got ' . $m['Text']]); ?>";
        var phone = RouteThrough(php);
        string script = Path.Combine(ZenbeNex.DataDir, "Communication", "PHP", php.Name + ".PHP");
        try
        {
            Send(phone, "hi \\\" \\");
            WaitFor(() => phone.Got.Count > 0);
            Assert.Equal(("got hi \\\" \\", "+36209999999"), (phone.Got[0].Text, phone.Got[0].ToAddress));
        }
        finally
        {
            // Taking the connection out deletes its script.
            OzConnectionManager.Instance.Remove(php);
            Assert.False(File.Exists(script));
        }
    }

    [Fact]
    public void ModemGpsSwitchesTheGpsOnAndSendsThePositionOfTheNmeaLinesOnItsSerialPort()
    {
        // socat's pseudo-terminal pair stands in for the modem: the connection opens one end, the
        // test plays the modem on the other.
        string port = "/tmp/gps" + Guid.NewGuid().ToString("N")[..8], modem = port + "peer";
        using var socat = System.Diagnostics.Process.Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={modem}");
        WaitFor(() => File.Exists(port) && File.Exists(modem));
        using var device = new FileStream(modem, FileMode.Open, FileAccess.ReadWrite);
        var gps = new OzC_ModemGPS { Name = "modemgps" };
        gps.Conf_C_ModemGPS.SerialPortName = port;
        gps.Conf_C_ModemGPS.EnableUnconditionalForward = true;
        gps.Conf_C_ModemGPS.MaxRate = 1;
        try
        {
            var phone = RouteThrough(gps);
            WaitFor(() => gps.ConnectionState == OzConnectionState.Connected);
            var start = new byte[10];
            Assert.Equal(10, device.ReadAtLeast(start, 10));
            Assert.Equal("$GPS_START", System.Text.Encoding.ASCII.GetString(start));

            // Text before the first sentence is dropped; a sentence counts once its line ends. A
            // fix within the minimum delay (1 s) after the previous one, or after the load, is not
            // forwarded; the next one is.
            void Modem(string text) { device.Write(System.Text.Encoding.ASCII.GetBytes(text)); device.Flush(); }
            Modem("garbage\r\n$GPGGA,123519,4807.038,N,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
            WaitFor(() => gps.CurrentPosition != null);
            Thread.Sleep(2500);
            Modem("$GPGGA,123521,4807.038,S,01131.000,E,1,07,0.9,546.5,M,46.9,M,,*47\r\n");
            WaitFor(() => phone.Got.Count > 0);
            Assert.Equal("-48.1173;11.516666666666667;546.5;7", Assert.Single(phone.Got).Text);
        }
        finally
        {
            gps.Disconnect();
            socat.Kill();
        }
    }

    [Fact]
    public void TextFilesSendTheFilesOfTheOutboxAndWriteIncomingMessagesIntoTheInbox()
    {
        string root = Directory.CreateTempSubdirectory("txtfiles").FullName;
        var txt = new OzC_TxtFiles { Name = "txtfiles" };
        var config = (OzConfigOfC_TxtFiles)txt.Config;
        config.SetRootDir(root);
        config.PollingEngine.PollingInterval = 1;
        try
        {
            var phone = RouteThrough(txt);
            // One message per row: recipient, delimiter, text. A file still being written (its
            // .lock file beside it) waits.
            File.WriteAllText(Path.Combine(config.DirOutbox, "later.txt"), "+36205555555;Not yet\n");
            File.WriteAllText(Path.Combine(config.DirOutbox, "later.txt.lock"), ".");
            File.WriteAllText(Path.Combine(config.DirOutbox, "batch.txt"), "+36201111111;Hello one\n+36202222222,Hello two\n\n");
            WaitFor(() => phone.Got.Count == 2);
            Assert.Equal(new[] { ("+36201111111", "Hello one"), ("+36202222222", "Hello two") }, phone.Got.Select(m => (m.ToAddress, m.Text)).OrderBy(x => x.Item1));
            Assert.False(File.Exists(Path.Combine(config.DirOutbox, "batch.txt")));
            Assert.True(File.Exists(Path.Combine(config.DirOutbox, "later.txt")));

            // A message routed to the connection is appended to the inbox file as a row.
            Send(phone, "Reply\non two lines");
            string inbox = Path.Combine(config.DirInbox, "inbox.sml");
            WaitFor(() => File.Exists(inbox) && File.ReadAllText(inbox).Length > 0);
            Assert.Equal("+36209999999;Reply on two lines\n", File.ReadAllText(inbox));
            // Its Processed answer is an accepted submit (else the sender's submit times out).
            WaitFor(() => phone.Accepted.Any(m => m.Text.StartsWith("Reply")));
        }
        finally
        {
            txt.Disconnect();
            Directory.Delete(root, true);
        }
    }

    // The FTP connection as its form sets it up for the FTP server on the port: user ftpuser, a second's polling, folders under sms.
    static OzC_FtpToSMSExtended FtpConnection(int port, string local)
    {
        var ftp = new OzC_FtpToSMSExtended { Name = "ftptest" };
        var config = (OzConf_FtpToSMSExtended)ftp.Config;
        config.ServerAddress = "127.0.0.1";
        config.Port = port;
        config.Username = "ftpuser";
        config.Password = "ftppw";
        config.CheckOutgoingDirectoryEvery = 1;
        config.PollingEngine.PollingInterval = 1;
        config.setBaseDir(local, "sms");
        return ftp;
    }

    [Fact]
    public void FtpConnectionSendsTheFilesOfTheServersOutboxAndUploadsIncomingMessagesToItsInbox()
    {
        // pyftpdlib (Debian's python3-pyftpdlib) stands in for the FTP server.
        string served = Directory.CreateTempSubdirectory("ftpserved").FullName, local = Directory.CreateTempSubdirectory("ftplocal").FullName;
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = System.Diagnostics.Process.Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -w -d {served} -u ftpuser -P ftppw");
        var ftp = FtpConnection(port, local);
        try
        {
            WaitFor(() => { try { using var c = new System.Net.Sockets.TcpClient("127.0.0.1", port); return true; } catch { return false; } });
            var phone = RouteThrough(ftp);
            WaitFor(() => Directory.Exists(Path.Combine(served, "sms", "out")));

            // The recipient on the first line, the text after it (the default format).
            File.WriteAllText(Path.Combine(served, "sms", "out", "msg1.sms"), "+36201111111\nHello over FTP");
            WaitFor(() => phone.Got.Count > 0, 20);
            Assert.Equal(("+36201111111", "Hello over FTP"), (phone.Got[0].ToAddress, phone.Got[0].Text));
            // The server's copy moved from the outbox to the sent folder.
            Assert.False(File.Exists(Path.Combine(served, "sms", "out", "msg1.sms")));
            Assert.True(File.Exists(Path.Combine(served, "sms", "sent", "msg1.sms")));

            // An incoming message becomes a file in the server's inbox: the sender, then the text.
            Send(phone, "Hi FTP");
            string[] uploaded = Array.Empty<string>();
            WaitFor(() => (uploaded = Directory.GetFiles(Path.Combine(served, "sms", "in"))).Length > 0, 20);
            WaitFor(() => File.ReadAllText(Assert.Single(uploaded)).Length > 0);
            Assert.Equal("+36209999999\nHi FTP", File.ReadAllText(uploaded[0]));
        }
        finally
        {
            ftp.Disconnect();
            ftp.Dispose();
            server.Kill();
            Directory.Delete(served, true);
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public void FtpConnectionLeavesAnOutboxFileThatItCouldNotDownloadOnTheServer()
    {
        string served = Directory.CreateTempSubdirectory("ftpserved").FullName, local = Directory.CreateTempSubdirectory("ftplocal").FullName;
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The FTP user may list, store and delete, but not download: every download fails.
        using var server = System.Diagnostics.Process.Start("/usr/bin/python3", new[] { "-c",
            "import sys\nfrom pyftpdlib.authorizers import DummyAuthorizer\nfrom pyftpdlib.handlers import FTPHandler\nfrom pyftpdlib.servers import FTPServer\n" +
            "FTPHandler.authorizer = DummyAuthorizer()\nFTPHandler.authorizer.add_user('ftpuser', 'ftppw', sys.argv[2], perm='elwdfmMT')\n" +
            "FTPServer(('127.0.0.1', int(sys.argv[1])), FTPHandler).serve_forever()", port.ToString(), served });
        var ftp = FtpConnection(port, local);
        try
        {
            WaitFor(() => { try { using var c = new System.Net.Sockets.TcpClient("127.0.0.1", port); return true; } catch { return false; } });
            RouteThrough(ftp);
            WaitFor(() => Directory.Exists(Path.Combine(served, "sms", "out")));
            File.WriteAllText(Path.Combine(served, "sms", "out", "msg1.sms"), "+36201111111\nHello over FTP");
            Thread.Sleep(4000);
            Assert.True(File.Exists(Path.Combine(served, "sms", "out", "msg1.sms")));
        }
        finally
        {
            ftp.Disconnect();
            ftp.Dispose();
            server.Kill();
            Directory.Delete(served, true);
            Directory.Delete(local, true);
        }
    }
}
