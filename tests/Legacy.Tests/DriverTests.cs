using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyneTra;
using LegacyHost;
using ozConnectionAPI;
using Xunit;

namespace Legacy.Tests
{
    /// <summary>
    /// Each driver does its job through the host against its operator's stand-in: the message goes
    /// out, the operator's report and the handset's answer come back.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// Asks the system for an unused loopback port by binding port 0, reads the number it
        /// chose, then releases it so a server or driver can bind the same number next.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string Url(int port, string path = "")
        {
            return "http://127.0.0.1:" + port + "/" + path;
        }

        /// <summary>
        /// A driver configured and connected through the host, as LegacyHost.exe runs it.
        /// </summary>
        public sealed class Driver : IDisposable
        {
            /// <summary>
            /// Public so tests can submit, wait, reconnect and read Received directly, besides
            /// going through the helper methods.
            /// </summary>
            public readonly HostConnection Host;
            private readonly IConnectionEvents driver;
            private readonly OzLogger logger;

            public Driver(string className, params string[] settings) : this(className, true, settings)
            {
            }

            /// <summary>
            /// The connected flag is the result Host.Connect must give, so a test can require a
            /// driver that fails to connect.
            /// </summary>
            public Driver(string className, bool connected, params string[] settings)
            {
                // A fresh six-hex-digit suffix keeps logger and host ids apart between tests that
                // load the same driver class.
                string id = className + "-test-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                driver = (IConnectionEvents)Program.CreateModule(className);
                logger = Program.CreateLogger(id);
                Host = new HostConnection(driver, id, logger);
                // The order matches the host's start sequence: the assembly is announced and the
                // host handed over before any settings arrive, and configuration precedes OnStart
                // and Connect.
                driver.DoAssemblyLoaded(typeof(OzConnectionEventsImpl).Assembly.Location);
                driver.DoInit(Host);
                ozHashtable values = new ozHashtable();
                foreach (string s in settings)
                    values[s.Substring(0, s.IndexOf('='))] = s.Substring(s.IndexOf('=') + 1);
                driver.OnConfigure(values, new StringBuilder());
                driver.OnStart();
                Assert.Equal(connected, Host.Connect());
            }

            /// <summary>
            /// Submits a text message; its host id stays in MessageId's place in the result.
            /// </summary>
            public string Send(string receiver, string text, int expected = OzConnectionEventsImpl.SUBMIT_ACCEPTED)
            {
                // The id is "t" plus ten hex digits, unique per call, and is what AssertReport
                // later looks the report up by.
                OzConnectionSMS sms = new OzConnectionSMS { MessageId = "t" + Guid.NewGuid().ToString("N").Substring(0, 10), MessageType = "SMS:TEXT", Encoded = false, Sender = "", Receiver = receiver, MessageData = text };
                string id = sms.MessageId;
                // The submit result code is checked here, so callers expecting rejection or a
                // pending result pass it as expected.
                Assert.Equal(expected, Host.Submit(sms));
                return id;
            }

            public void AssertReport(string id, DeliveryStatus status)
            {
                // A null report (none arrived within the wait) fails the test before the status is
                // compared.
                OzConnectionDeliveryReport report = Host.WaitForReport(id, 10000);
                Assert.NotNull(report);
                Assert.Equal(status, report.StatusCode);
            }

            public void AssertReply(string text)
            {
                // Takes the next incoming message the host holds; only its text is compared, not
                // sender or type.
                OzConnectionSMS reply = Host.WaitForMessage(10000);
                Assert.NotNull(reply);
                Assert.Equal(text, reply.MessageData);
            }

            public void Dispose()
            {
                // Disconnects only when still connected, so a driver built with connected false,
                // or one the test already disconnected, is not disconnected twice; the logger is
                // stopped last.
                if (Host.ConnectionStateConnnected())
                    Host.Disconnect();
                logger.StopAndWait();
            }
        }

        [Fact]
        public void ParlayX2SubmitGetsReceiptAndReply()
        {
            // Three ports: the operator's, the one the driver listens on for incoming messages,
            // and one shared by the receipt and status URLs.
            int op = FreePort(), inbound = FreePort(), receipt = FreePort();
            using (ParlayXOperator.ParlayXOperatorServer server = new ParlayXOperator.ParlayXOperatorServer(Url(op), "sp1", "pw1", null, null, null) { Echo = true })
            {
                server.Start();
                using (Driver d = new Driver("ozDrvMtnCameroon.Main", "tbSendSmsUrl=" + Url(op, "SendSms"), "tbSmsNotificationUrl=" + Url(op, "SmsNotificationManager"),
                    "tbIncomingMessageUrl=" + Url(inbound, "notify/"), "tbDeliveryReceiptUrl=" + Url(receipt, "receipt/"), "tbDeliveryStatusUrl=" + Url(receipt, "receipt/"),
                    "tbSpId=sp1", "tbSpPassword=pw1"))
                {
                    // Echo on the server is what makes the answering message "Re: Hello" come in.
                    d.AssertReport(d.Send("237670000001", "Hello"), DeliveryStatus.Delivered);
                    d.AssertReply("Re: Hello");
                }
            }
        }

        [Fact]
        public void Mm7SubmitGetsTheMmscsIdAndItsDeliveryReport()
        {
            int op = FreePort(), vasp = FreePort();
            using (Mm7Mmsc.Mm7MmscServer server = new Mm7Mmsc.Mm7MmscServer(Url(op, "mm7/"), Url(vasp, "mm7/")))
            {
                server.Start();
                // The expected status here is Accepted, not Delivered, and no reply is asked for.
                using (Driver d = new Driver("evreVia.Main", "MM7SubmitURL=" + Url(op, "mm7/"), "MM7ListenerUrl=" + Url(vasp, "mm7/")))
                    d.AssertReport(d.Send("36201234567", "Hello"), DeliveryStatus.Accepted);
            }
        }

        [Fact]
        public void ParlayX2FaultRejectsTheMessage()
        {
            int op = FreePort();
            using (ParlayXOperator.ParlayXOperatorServer server = new ParlayXOperator.ParlayXOperatorServer(Url(op), "sp1", "pw1", null, null, null))
            {
                server.Start();
                // The driver's password differs from the server's "pw1", so the submit must come
                // back rejected.
                using (Driver d = new Driver("ozDrvMtnCameroon.Main", "tbSendSmsUrl=" + Url(op, "SendSms"), "tbSpId=sp1", "tbSpPassword=wrong"))
                    d.Send("237670000001", "Hello", OzConnectionEventsImpl.SUBMIT_REJECTED);
                // Zero submissions counted confirms the rejected message never got past the
                // server's credential check.
                Assert.Equal(0, server.Submitted);
            }
        }

        [Fact]
        public void ParlayX1TextGoesAsTextAndItsReportComesAsNotification()
        {
            int op = FreePort(), inbound = FreePort();
            // Empty first credentials and "tmuser"/"tmpw" as the second pair; the driver's
            // UsernameHTTP and PasswordHTTP match that second pair.
            using (ParlayXOperator.ParlayXOperatorServer server = new ParlayXOperator.ParlayXOperatorServer(Url(op), "", "", "tmuser", "tmpw", Url(inbound, "SmsNotificationPort")) { Echo = true })
            {
                server.Start();
                // the binary port is not there: a text message that went the binary way fails
                using (Driver d = new Driver("prireFen.Main", "UsernameHTTP=tmuser", "PasswordHTTP=tmpw", "SubmitURL=" + Url(op, "SendSmsPort"),
                    "SubmitWAPURL=" + Url(FreePort(), "SendMessagePort"), "ReceiveURL=" + Url(inbound, "SmsNotificationPort")))
                {
                    // This driver's report must carry MessageWasSent rather than Delivered.
                    d.AssertReport(d.Send("385981234567", "Hello"), DeliveryStatus.MessageWasSent);
                    d.AssertReply("Re: Hello");
                }
            }
        }

        [Fact]
        public void RestTemplateSubmitGetsStatusAndReply()
        {
            int op = FreePort(), listen = FreePort();
            // The shown RestSmsOperatorServer accepts only username "acme" with password "secret",
            // which the driver's tHttpUsername and PasswordHTTP supply; its callback URL is the
            // driver's tListenUrl.
            using (RestSmsOperator.RestSmsOperatorServer server = new RestSmsOperator.RestSmsOperatorServer(Url(op), Url(listen, "Receive/"), "acme", "secret") { Echo = true })
            {
                server.Start();
                using (Driver d = new Driver("garviNia.Main", "tSelectedTemplate=Rest", "tSendUrl=" + Url(op, "send"), "tListenUrl=" + Url(listen, "Receive/"),
                    "tParameterMapping=accountletter=A", "tHttpUsername=acme", "PasswordHTTP=secret"))
                {
                    // After "0:Accepted" the server posts status=1 with the submitted id back to
                    // the driver's listener, and this assertion requires that to become Delivered;
                    // with Echo it then posts "Re: Hello".
                    d.AssertReport(d.Send("36201234567", "Hello"), DeliveryStatus.Delivered);
                    d.AssertReply("Re: Hello");
                }
            }
        }

        [Fact]
        public void GenericHttpClientFillsTheUrlAndReadsTheSuccessWord()
        {
            int op = FreePort();
            using (EggOperator.EggOperatorServer server = new EggOperator.EggOperatorServer(Url(op, "api/"), Url(FreePort(), "cb/"), "acme", "secret"))
            {
                server.Start();
                // The URL template carries $messageid, $recipient and $messagedata for the driver
                // to fill; RespSuccess=0 gives the word the response must show for success.
                using (Driver d = new Driver("garviNiaClient.Main", "TargetURL=" + Url(op, "api/client.php") + "?transid=$messageid&account=acme&key=secret&c_mobid=$recipient&c_subject=$messagedata",
                    "RespSuccess=0"))
                    d.Send("639171234567", "Hello");
                // One submission counted on the server shows the filled URL reached it and passed
                // its credentials.
                Assert.Equal(1, server.Submitted);
            }
        }

        [Fact]
        public void SmtpDriverMailsTheMessageToTheGateway()
        {
            int op = FreePort();
            using (SmtpOperator.SmtpOperatorServer server = new SmtpOperator.SmtpOperatorServer(IPAddress.Loopback, op))
            {
                server.Start();
                // MailTo holds $recipient, so the recipient header is checked with the receiver
                // number substituted in.
                using (Driver d = new Driver("ozDrvSMTP.Main", "SMTPServer=127.0.0.1", "SMTPPort=" + op, "MailFrom=gw@example.com", "MailTo=$recipient@sms.example.com"))
                    d.Send("36201234567", "Hello");
                Assert.Single(server.Messages);
                Assert.Contains("To: 36201234567@sms.example.com", server.Messages[0]);
                Assert.Contains("Hello", server.Messages[0]);
            }
        }

        [Fact]
        public void Mm4ForwardRequestGoesOverSmtp()
        {
            int op = FreePort();
            using (SmtpOperator.SmtpOperatorServer server = new SmtpOperator.SmtpOperatorServer(IPAddress.Loopback, op))
            {
                server.Start();
                // the driver's own receiver wants the same port; here it cannot have it
                using (Driver d = new Driver("dorlaNex.Main", "Host=127.0.0.1", "Port=" + op))
                {
                    // Over SMTP the submit does not settle at once, so the pending result code is
                    // expected.
                    string id = d.Send("36201234567", "Hello", OzConnectionEventsImpl.SUBMIT_WAITFORRESULT);
                    // Polls up to 300 times at 100 ms, about 30 seconds, for the mail to reach the
                    // server.
                    for (int i = 0; i < 300 && server.Messages.Count == 0; i++)
                        Thread.Sleep(100);
                    Assert.Single(server.Messages);
                    Assert.Contains("X-Mms-Message-Type: MM4_forward.REQ", server.Messages[0]);
                    // The MM4 message id header must be the host's id, in quotes, so later reports
                    // can be matched to it.
                    Assert.Contains("X-Mms-Message-ID: \"" + id + "\"", server.Messages[0]);
                    Assert.Contains("To: 36201234567/TYPE=PLMN", server.Messages[0]);
                }
            }
        }

        [Fact]
        public void Mm4ReplyThatArrivesWhileThePreviousIsHandledCountsForTheNextStep()
        {
            int port = FreePort();
            TcpListener mmsc = new TcpListener(IPAddress.Loopback, port);
            mmsc.Start();
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Driver output is captured to check submit outcomes; the writer is synchronized
            // because driver threads may write to it concurrently, and it is restored in finally.
            Console.SetOut(TextWriter.Synchronized(output));
            string[] ids = new string[5];
            try
            {
                // the driver's own receiver wants the same port; here it cannot have it
                using (Driver d = new Driver("dorlaNex.Main", "Host=127.0.0.1", "Port=" + port))
                {
                    for (int n = 0; n < ids.Length; n++)
                    {
                        ids[n] = d.Send("36201234567", "Hello " + n, OzConnectionEventsImpl.SUBMIT_WAITFORRESULT);
                        // Each of the five submits opens its own SMTP connection, which this loop
                        // accepts and answers itself.
                        using (TcpClient client = mmsc.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            stream.ReadTimeout = 10000;
                            StreamReader reader = new StreamReader(stream);
                            // a greeting that fills the driver's read, and the answer to EHLO already behind it
                            Write(stream, "220 " + new string('x', 65535 - 6) + "\r\n250 OK");
                            // Steps with a null reply send nothing, since the EHLO answer already
                            // went out behind the greeting.
                            foreach (string[] step in new[] { new[] { "EHLO", null }, new[] { "MAIL", "250 OK" }, new[] { "RCPT", "250 OK" }, new[] { "DATA", "354 go ahead" } })
                            {
                                Assert.StartsWith(step[0], reader.ReadLine());
                                if (step[1] != null)
                                    Write(stream, step[1]);
                            }
                            // Skips the message body up to the lone "." that ends SMTP DATA.
                            while (reader.ReadLine() != ".")
                            {
                            }
                            Write(stream, "250 OK queued");
                            Assert.Equal("QUIT", reader.ReadLine());
                            Write(stream, "221 bye");
                            // Waits up to 100 times at 100 ms for this message's accepted or
                            // rejected line before the next submit starts, so each reply belongs
                            // to one step.
                            for (int i = 0; i < 100 && !output.ToString().Contains("SUBMIT ACCEPTED " + ids[n]) && !output.ToString().Contains("SUBMIT REJECTED " + ids[n]); i++)
                                Thread.Sleep(100);
                        }
                    }
                }
            }
            finally
            {
                Console.SetOut(console);
                mmsc.Stop();
            }
            // Every one of the five ids must have been accepted; a rejected line for any fails
            // here.
            foreach (string id in ids)
                Assert.Contains("SUBMIT ACCEPTED " + id, output.ToString());
        }

        private static void Write(Stream stream, string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
        }

        [Fact]
        public void Mm4DeliveryReportOverSmtpComesAsReport()
        {
            int port = FreePort();
            // No server is started: the test connects to the port the driver itself listens on and
            // plays the MMSC's side.
            using (Driver d = new Driver("dorlaNex.Main", "Host=127.0.0.1", "Port=" + port))
            {
                // the MMSC's side of the dialogue, one reply line per command
                using (TcpClient mmsc = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = mmsc.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    Assert.StartsWith("220", reader.ReadLine());
                    // Each pair is the line the MMSC sends and the reply code the driver must
                    // start its answer with; the last entry is the whole delivery report ending
                    // with the lone ".".
                    foreach (string[] step in new[] {
                        new[] { "EHLO mmsc", "250" }, new[] { "MAIL FROM:<mmsc/TYPE=PLMN>", "250" }, new[] { "RCPT TO:<vasp/TYPE=PLMN>", "250" }, new[] { "DATA", "354" },
                        new[] { "X-Mms-3GPP-MMS-Version: 6.10.0\r\nX-Mms-Message-Type: MM4_delivery_report.REQ\r\nX-Mms-Transaction-ID: \"tr1\"\r\nX-Mms-Message-ID: \"m1\"\r\n"
                            + "From: 36201234567/TYPE=PLMN\r\nTo: 2910/TYPE=PLMN\r\nX-Mms-MM-Status-Code: Retrieved\r\n\r\n.", "250" } })
                    {
                        byte[] line = Encoding.ASCII.GetBytes(step[0] + "\r\n");
                        stream.Write(line, 0, line.Length);
                        Assert.StartsWith(step[1], reader.ReadLine());
                    }
                }
                // The report is looked up by "m1", the id carried in the report's message id
                // header, and its Retrieved status must come through as Delivered.
                d.AssertReport("m1", DeliveryStatus.Delivered);
            }
        }

        [Fact]
        public void O2M2MSubmitOverHttpsWithClientCertificateGetsReportAndReply()
        {
            string dir = Path.Combine(Path.GetTempPath(), "o2m2m-test-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "server", "client" })
            {
                Openssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout " + name + ".key -out " + name + ".crt -days 2 -subj /CN=127.0.0.1");
                Openssl(dir, "pkcs12 -export -in " + name + ".crt -inkey " + name + ".key -out " + name + ".p12 -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            }
            int op = FreePort();
            string url = "https://127.0.0.1:" + op + "/premiumsms/32/";
            using (O2M2MOperator.O2M2MOperatorServer server = new O2M2MOperator.O2M2MOperatorServer(op, new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(dir, "server.p12"), "pw"),
                new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(dir, "client.p12"), "pw"), "acme", "secret") { Echo = true })
            {
                server.Start();
                // Both certificates are self-signed, so the driver is set to accept an unknown CA
                // and a mismatched name.
                using (Driver d = new Driver("ozDrvO2M2M.Main", "URLSender=" + url + "sender?client=acme", "URLReceiver=" + url + "receiver?client=acme", "URLConfirm=" + url + "confirm?client=acme",
                    "CertPath=" + Path.Combine(dir, "client.p12"), "PasswordCert=pw", "Username=acme", "PasswordUser=secret", "AcceptInvalidCertCA=on", "AcceptInvalidCertCN=on"))
                {
                    d.AssertReport(d.Send("+420601234567", "Hello"), DeliveryStatus.Delivered);
                    d.AssertReply("Re: Hello");
                }
            }
            Directory.Delete(dir, true);
        }

        private static void Openssl(string dir, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before WaitForExit so a full redirected pipe
                // cannot stall openssl; a non-zero exit fails the test.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void SonofonSubmitOverTcpIsTakenAndTheAnswerComesBack()
        {
            int op = FreePort(), receive = FreePort();
            using (SonofonOperator.SonofonOperatorServer server = new SonofonOperator.SonofonOperatorServer(op, "demo", Url(receive)) { Echo = true })
            {
                server.Start();
                using (Driver d = new Driver("ozDrvSonofonDenmark.Main", "PushIP=127.0.0.1", "PushPort=" + op, "PushUsername=demo", "ReceiveURL=" + Url(receive)))
                {
                    // Only the answering message is checked for this driver; the server's count of
                    // one submission is checked after the driver is disposed.
                    d.Send("4520123456", "Hello");
                    d.AssertReply("Re: Hello");
                }
                Assert.Equal(1, server.Submitted);
            }
        }

        [Fact]
        public void UssdBindsSendsAndGetsTheHandsetsAnswer()
        {
            int op = FreePort();
            using (UssdGateway.UssdGatewayServer server = new UssdGateway.UssdGatewayServer(op, "ussduser", "ussdpw") { Echo = true })
            {
                server.Start();
                using (Driver d = new Driver("vallaDex.Main", "tHost=127.0.0.1", "tPort=" + op, "tUserName=ussduser", "PasswordCredential=ussdpw", "tServiceCode=*100#"))
                {
                    d.Send("36201234567", "Balance: 100");
                    d.AssertReply("Re: Balance: 100");
                }
            }
        }

        [Fact]
        public void UssdPdusThatArriveInOneReadAreEachHandled()
        {
            int op = FreePort();
            TcpListener gateway = new TcpListener(IPAddress.Loopback, op);
            gateway.Start();
            TcpClient client;
            using (Driver d = new Driver("vallaDex.Main", "tHost=127.0.0.1", "tPort=" + op, "tUserName=ussduser", "PasswordCredential=ussdpw", "tSendUssdUnbind=off"))
            {
                // The driver connects when built, so one client is accepted and the test answers
                // as the gateway.
                client = gateway.AcceptTcpClient();
                // the bind response and the handset's first message, as a busy driver reads them: in one chunk
                byte[] pdus = UssdGateway.UssdGatewayServer.Pdu(UssdGateway.UssdGatewayServer.BindResp, 0, 0xFFFFFFFF, 0xFFFFFFFF, UssdGateway.UssdGatewayServer.Strings("ussduser"))
                    .Concat(UssdGateway.UssdGatewayServer.Pdu(UssdGateway.UssdGatewayServer.Begin, 0, 1, 0xFFFFFFFF, new byte[] { 0x10, 0x01 }
                        .Concat(UssdGateway.UssdGatewayServer.Strings("36201234567", "*100#")).Concat(new byte[] { 0x0F }).Concat(UssdGateway.UssdGatewayServer.Strings("Balance")).ToArray())).ToArray();
                // Both PDUs go out in one write; the assertion that follows requires the driver to
                // handle the second one, whose text is "Balance".
                client.GetStream().Write(pdus, 0, pdus.Length);
                d.AssertReply("Balance");
            }
            client.Close();
            gateway.Stop();
        }

        [Fact]
        public void UssdBindsAgainAfterTheGatewayClosedTheLink()
        {
            int op = FreePort();
            TcpListener gateway = new TcpListener(IPAddress.Loopback, op);
            gateway.Start();
            using (Driver d = new Driver("vallaDex.Main", "tHost=127.0.0.1", "tPort=" + op, "tUserName=ussduser", "PasswordCredential=ussdpw"))
            {
                TcpClient client = gateway.AcceptTcpClient();
                byte[] bindResp = UssdGateway.UssdGatewayServer.Pdu(UssdGateway.UssdGatewayServer.BindResp, 0, 0xFFFFFFFF, 0xFFFFFFFF, UssdGateway.UssdGatewayServer.Strings("ussduser"));
                client.GetStream().Write(bindResp, 0, bindResp.Length);
                // The pause lets the driver take the bind response before the link is closed.
                Thread.Sleep(500);
                client.Close();
                // Polls up to 100 times at 100 ms for the host to notice the closed link, then
                // requires it to be disconnected.
                for (int i = 0; i < 100 && d.Host.ConnectionStateConnnected(); i++)
                    Thread.Sleep(100);
                Assert.False(d.Host.ConnectionStateConnnected());
                // the next connect logs in again
                Assert.True(d.Host.Connect());
                client = gateway.AcceptTcpClient();
                client.ReceiveTimeout = 10000;
                byte[] header = new byte[20];
                // A 20-byte header must arrive; its four bytes at offset 4, read by BitConverter
                // in the machine's byte order, must equal the Bind command.
                Assert.Equal(20, client.GetStream().Read(header, 0, 20));
                Assert.Equal(UssdGateway.UssdGatewayServer.Bind, BitConverter.ToUInt32(header, 4));
                client.Close();
            }
            gateway.Stop();
        }

        // The listener thread of a stopped server runs Listen on the closed socket.
        [Fact]
        public void UssdServerStoppedBeforeAnyClientConnectedEndsItsListenerQuietly()
        {
            // The connection type is created by reflection with a free port, connected,
            // disconnected, then Listen is called by hand; the test passes only if Invoke throws
            // nothing.
            Type type = typeof(vallaDex.Main).Assembly.GetType("vallaDex.Connection.UssdServerConnection");
            vallaDex.Connection.UssdConnection server = (vallaDex.Connection.UssdConnection)Activator.CreateInstance(type, FreePort());
            Assert.True(server.Connect());
            server.Disconnect();
            type.GetMethod("Listen").Invoke(server, null);
        }

        [Fact]
        public void EaifMmsSentToItsOwnListenerComesBack()
        {
            int port = FreePort();
            // The listening address and the terminating address are the same URL, so the MMS the
            // driver sends arrives back at its own listener.
            using (Driver d = new Driver("briviLix.Main", "tbListeningAddress=" + Url(port), "TbTerminatingAA=" + Url(port)))
            {
                d.Send("36201234567", "Hello");
                Assert.Equal("MMS:XML", d.Host.WaitForMessage(10000).MessageType);
            }
        }

        [Fact]
        public void EaifMmsKeepsAPlainTextWithAnAmpersand()
        {
            int port = FreePort();
            using (Driver d = new Driver("briviLix.Main", "tbListeningAddress=" + Url(port), "TbTerminatingAA=" + Url(port)))
            {
                d.Send("36201234567", "Fish & chips");
                // The ampersand in the text must appear escaped inside the subject element of the
                // XML the listener receives.
                Assert.Contains("<subject>Fish &amp; chips</subject>", d.Host.WaitForMessage(10000).MessageData);
            }
        }

        // Drivers whose operator host is fixed in their code: no setting points them here.

        [Fact]
        public void TdcParlayXWithItsFixedBaseUrlPointedAtTheStandIn()
        {
            int op = FreePort(), local = FreePort();
            string fixedUrl = elroDex.TDCCPSConnectionSettings.ServiceBaseUrl;
            elroDex.TDCCPSConnectionSettings.ServiceBaseUrl = Url(op);
            try
            {
                using (ParlayXOperator.ParlayXOperatorServer server = new ParlayXOperator.ParlayXOperatorServer(Url(op), "", "", "tdcuser", "tdcpw", null) { Echo = true })
                {
                    server.Start();
                    using (Driver d = new Driver("elroDex.Main", "Username=tdcuser", "Password=tdcpw", "LocalEndPoint=" + Url(local), "ServiceName=SmsNotificationClient",
                        "SendSmsUserID=send1", "SmsNotificationUserID=notify1", "ReceiveSmsUserID=receive1", "PollingPeriod=60"))
                    {
                        d.AssertReport(d.Send("4520123456", "Hello"), DeliveryStatus.Delivered);
                        d.AssertReply("Re: Hello");
                    }
                }
            }
            finally
            {
                elroDex.TDCCPSConnectionSettings.ServiceBaseUrl = fixedUrl;
            }
        }

        [Fact]
        public void TropoSessionPostedToItsListenerComesAsMessage()
        {
            int port = FreePort();
            using (Driver d = new Driver("ozDrvTropo.Main", "tWebServerUrl=" + Url(port, "receiveSms/"), "tMessagingToken=token", "tPhoneNumber=+3612345678"))
            {
                using (WebClient client = new WebClient())
                    client.UploadString(Url(port, "receiveSms/"), "{\"session\":{\"id\":\"s1\",\"initialText\":\"Hello\",\"from\":{\"id\":\"\\\"+36201234567\\\"\",\"channel\":\"TEXT\"},\"to\":{\"id\":\"+3612345678\"}}}");
                d.AssertReply("Hello");
                Assert.Equal("+36201234567", d.Host.Received[0].Sender);
            }
        }

        [Fact]
        public void TwilioWithoutAnAnswerFromItsHostIsNotConnected()
        {
            // WSURL points at a free port with nothing listening, so Connect must return false;
            // the empty body just builds and disposes the driver.
            using (new Driver("ozDrvTwilio.Main", false, "AccountSID=AC0123456789abcdef0123456789abcdef", "AuthToken=token", "WSURL=" + Url(FreePort())))
            {
            }
        }

        // Its listener starts once Twilio's host has answered; the test starts it as OnConnect does.
        [Fact]
        public void TwilioMessageComesOnlyWithTheSignatureOfItsAuthToken()
        {
            int port = FreePort();
            using (Driver d = new Driver("ozDrvTwilio.Main", false, "AccountSID=AC0123456789abcdef0123456789abcdef", "AuthToken=token", "WSURL=" + Url(port)))
            {
                // Reads Driver's private driver field, then starts the listener through the
                // driver's non-public WebServerStart, which must return true.
                object twilio = typeof(Driver).GetField("driver", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d);
                Assert.True((bool)twilio.GetType().GetMethod("WebServerStart", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(twilio, null));
                string form = "SmsSid=SM0123456789abcdef0123456789abcdef&AccountSid=AC0123456789abcdef0123456789abcdef&From=%2B36201234567&To=%2B3612345678&Body=Hello";
                // The signed text is the request URL followed by each form key and its decoded
                // value, keys in alphabetical order: AccountSid, Body, From, SmsSid, To.
                string signed = Url(port, "sms") + "AccountSidAC0123456789abcdef0123456789abcdefBodyHelloFrom+36201234567SmsSidSM0123456789abcdef0123456789abcdefTo+3612345678";
                // The first post carries an empty signature, the second the HMAC-SHA1 of the
                // signed text keyed with the auth token, in Base64.
                foreach (string signature in new[] { "", Convert.ToBase64String(new System.Security.Cryptography.HMACSHA1(Encoding.UTF8.GetBytes("token")).ComputeHash(Encoding.UTF8.GetBytes(signed))) })
                    using (WebClient client = new WebClient())
                    {
                        client.Headers["X-Twilio-Signature"] = signature;
                        client.UploadString(Url(port, "sms"), form);
                    }
                d.AssertReply("Hello");
                // Exactly one message received shows the unsigned post was dropped and only the
                // signed one came through.
                Assert.Single(d.Host.Received);
                twilio.GetType().GetMethod("WebServerStop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(twilio, null);
            }
        }
    }
}
