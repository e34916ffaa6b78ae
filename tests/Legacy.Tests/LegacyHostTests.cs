/*
 * Runs legacy modules inside the host in-process, the way the command-line host does. A renreTia
 * driver is given a HostConnection, configured with the operator server's URLs and account, and
 * connected. It then submits messages and waits for reports and replies that come back through its
 * callback listener. Each test takes two fresh loopback ports, one for the operator server and one
 * for the driver's callback, and starts the server before the driver so the first submission finds
 * it listening. The host is disconnected and the logger stopped in a finally block, so a failing
 * assertion does not leave a listener or logging thread behind for the next test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyneTra;
using EggOperatorServer = EggOperator.EggOperatorServer;
using LegacyHost;
using ozApplicationAPI;
using ozConnectionAPI;
using Xunit;

namespace Legacy.Tests
{
    /// <summary>
    /// Drives a legacy driver and a legacy application through the host, as LegacyHost.exe does.
    /// </summary>
    public class LegacyHostTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused loopback port; the listener
        /// is stopped at once so the caller can bind that port itself.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Configures and connects the renreTia driver against the operator stand-in.
        /// </summary>
        private static HostConnection Connect(IConnectionEvents driver, int operatorPort, int callbackPort, string key, OzLogger logger)
        {
            // The host is created and handed to the driver with DoInit before OnConfigure, so the
            // driver already has its host when it reads the settings. The host's name carries the
            // callback port, the same name the test's logger is created with.
            HostConnection host = new HostConnection(driver, "renreTia-test-" + callbackPort, logger);
            driver.DoInit(host);
            ozHashtable settings = new ozHashtable();
            // The provider URL lies under the /api/ prefix the operator server is started with.
            // The callback URL is where the driver listens for delivery reports and incoming
            // messages. The account and key must match the server's for a submission to be
            // accepted.
            settings["tbProviderUrl"] = "http://127.0.0.1:" + operatorPort + "/api/client.php";
            settings["tbCallbackUrl"] = "http://127.0.0.1:" + callbackPort + "/EggCallback/";
            settings["tbAccount"] = "acme";
            settings["tbKey"] = key;
            driver.OnConfigure(settings, new StringBuilder());
            // A failed connect ends the test here rather than at the first submission.
            Assert.True(host.Connect());
            return host;
        }

        private static OzConnectionSMS Message(string text)
        {
            // The id is "t" plus eight hex digits of a new GUID, so each message has its own id
            // and WaitForReport matches the report to this message only.
            return new OzConnectionSMS { MessageId = "t" + System.Guid.NewGuid().ToString("N").Substring(0, 8), MessageType = "SMS:TEXT", Receiver = "639171234567", MessageData = text };
        }

        [Fact]
        public void DriverSubmitsToOperatorAndGetsDeliveryReportAndReply()
        {
            int operatorPort = FreePort(), callbackPort = FreePort();
            // Echo makes the server answer each submitted message, and the test later receives
            // that answer as the reply.
            using (EggOperatorServer server = new EggOperatorServer("http://127.0.0.1:" + operatorPort + "/api/", "http://127.0.0.1:" + callbackPort + "/EggCallback/", "acme", "secret") { Echo = true })
            {
                server.Start();
                IConnectionEvents driver = (IConnectionEvents)Program.CreateModule("renreTia.Main");
                OzLogger logger = Program.CreateLogger("renreTia-test-" + callbackPort);
                HostConnection host = Connect(driver, operatorPort, callbackPort, "secret", logger);
                try
                {
                    OzConnectionSMS sms = Message("Hello");
                    // Submit returns the operator's verdict directly, and the server's Submitted
                    // counter shows that exactly one request reached it.
                    Assert.Equal(OzConnectionEventsImpl.SUBMIT_ACCEPTED, host.Submit(sms));
                    Assert.Equal(1, server.Submitted);

                    // The report comes back through the callback URL and is matched by message id;
                    // NotNull fails the test if none came within the wait.
                    OzConnectionDeliveryReport report = host.WaitForReport(sms.MessageId, 10000);
                    Assert.NotNull(report);
                    Assert.Equal(DeliveryStatus.DELIVERED_TO_HANDSET, report.StatusCode);

                    // The reply is checked by its text, which is the original with "Re: " in
                    // front, and by the number it carries.
                    OzConnectionSMS reply = host.WaitForMessage(10000);
                    Assert.NotNull(reply);
                    Assert.Equal("Re: Hello", reply.MessageData);
                    Assert.Equal("2910", reply.Receiver);
                }
                finally
                {
                    host.Disconnect();
                    logger.StopAndWait();
                }
            }
        }

        [Fact]
        public void DriverRunPrintsEveryMessageThatComesWithinItsWait()
        {
            int operatorPort = FreePort(), callbackPort = FreePort();
            string callback = "http://127.0.0.1:" + callbackPort + "/EggCallback/";
            using (EggOperatorServer server = new EggOperatorServer("http://127.0.0.1:" + operatorPort + "/api/", callback, "acme", "secret"))
            {
                server.Start();
                // Console output is captured through a synchronized writer because the driver and
                // pool threads may write at the same time. The real writer is kept so it can be
                // restored afterwards.
                StringWriter output = new StringWriter();
                TextWriter console = Console.Out;
                Console.SetOut(TextWriter.Synchronized(output));
                // the handset's two messages, a second apart, once the driver listens
                ThreadPool.QueueUserWorkItem(s =>
                {
                    using (WebClient client = new WebClient())
                    {
                        // Up to 100 attempts, 100 ms apart, give the driver about ten seconds to
                        // open its callback listener; a WebException means nothing is answering
                        // yet.
                        for (int i = 0; i < 100; i++)
                        {
                            try
                            {
                                client.DownloadString(callback + "?transid=mo1&time_rcvd=20261201100000&c_mobid=639171234567&shortcode=2910&message=One");
                                break;
                            }
                            catch (WebException)
                            {
                                Thread.Sleep(100);
                            }
                        }
                        // The second message follows a second later, well inside the driver's
                        // eight-second wait. A failure to send it is swallowed and shows up as the
                        // missing "Two" below.
                        Thread.Sleep(1000);
                        try
                        {
                            client.DownloadString(callback + "?transid=mo2&time_rcvd=20261201100001&c_mobid=639171234567&shortcode=2910&message=Two");
                        }
                        catch (WebException)
                        {
                        }
                    }
                });
                try
                {
                    // Main runs driver mode with name=value settings and "--wait 8" and must
                    // return 0. The assertions below look in the captured output for each
                    // message's text after a colon.
                    Assert.Equal(0, Program.Main(new[] { "driver", "renreTia.Main", "tbProviderUrl=http://127.0.0.1:" + operatorPort + "/api/client.php",
                        "tbCallbackUrl=" + callback, "tbAccount=acme", "tbKey=secret", "--wait", "8" }));
                }
                finally
                {
                    // The console is restored in finally, so later tests print to the real console
                    // even if Main throws.
                    Console.SetOut(console);
                }
                Assert.Contains(": One", output.ToString());
                Assert.Contains(": Two", output.ToString());
            }
        }

        [Fact]
        public void DriverReportsRejectionOfWrongKey()
        {
            int operatorPort = FreePort(), callbackPort = FreePort();
            using (EggOperatorServer server = new EggOperatorServer("http://127.0.0.1:" + operatorPort + "/api/", "http://127.0.0.1:" + callbackPort + "/EggCallback/", "acme", "secret"))
            {
                server.Start();
                IConnectionEvents driver = (IConnectionEvents)Program.CreateModule("renreTia.Main");
                OzLogger logger = Program.CreateLogger("renreTia-test-" + callbackPort);
                // The server does not expect this key. Connecting still succeeds, but the
                // submission must be rejected and must not count as submitted.
                HostConnection host = Connect(driver, operatorPort, callbackPort, "wrong", logger);
                try
                {
                    Assert.Equal(OzConnectionEventsImpl.SUBMIT_REJECTED, host.Submit(Message("Hello")));
                    Assert.Equal(0, server.Submitted);
                }
                finally
                {
                    host.Disconnect();
                    logger.StopAndWait();
                }
            }
        }

        [Fact]
        public void DriverSendsAnInternationalNumberWithItsPlus()
        {
            int operatorPort = FreePort(), callbackPort = FreePort();
            using (EggOperatorServer server = new EggOperatorServer("http://127.0.0.1:" + operatorPort + "/api/", "http://127.0.0.1:" + callbackPort + "/EggCallback/", "acme", "secret") { Echo = true })
            {
                server.Start();
                IConnectionEvents driver = (IConnectionEvents)Program.CreateModule("renreTia.Main");
                OzLogger logger = Program.CreateLogger("renreTia-test-" + callbackPort);
                HostConnection host = Connect(driver, operatorPort, callbackPort, "secret", logger);
                try
                {
                    OzConnectionSMS sms = Message("Hello");
                    // The reply's Sender shows the number as the operator took it, so a plus lost
                    // on the way would make the comparison fail.
                    sms.Receiver = "+639171234567";
                    Assert.Equal(OzConnectionEventsImpl.SUBMIT_ACCEPTED, host.Submit(sms));
                    // the handset answers from the number the operator took
                    OzConnectionSMS reply = host.WaitForMessage(10000);
                    Assert.NotNull(reply);
                    Assert.Equal("+639171234567", reply.Sender);
                }
                finally
                {
                    host.Disconnect();
                    logger.StopAndWait();
                }
            }
        }

        [Fact]
        public void ApplicationReceivesMessageAndForwardsIt()
        {
            // The forwarder is an application module, not a driver; its HostApplication records
            // each message the module sends in Sent, which the assertions read.
            OzApplicationEventsImpl app = (OzApplicationEventsImpl)Program.CreateModule("ozAppForwarder.Main");
            HostApplication host = new HostApplication("forwarder-test");
            app.DoInit(host);
            OzApplicationSMS response;
            // The call reports whether the message was accepted, and the out response is not
            // checked. The message sent on must go to the second number given, with its text
            // unchanged.
            bool accepted = app.OnMessageReceviedSendResponse(new OzApplicationSMS("+36201111111", "+36209999999", "Forward me"), out response);
            Assert.True(accepted);
            Assert.Single(host.Sent);
            Assert.Equal("+36209999999", host.Sent[0].Receiver);
            Assert.Equal("Forward me", host.Sent[0].MessageData);
        }
    }
}
