/*
 * Integration tests that drive each legacy application through LegacyHost's Program.RunApp and
 * check what it did against a real local peer. Run turns flat (sender, receiver, text) triples
 * into "receive" entries, and the HostApplication built by Host records the sent messages and
 * rendered pages that the assertions read. The SNMP tests build and parse BER packets with
 * Message, Tlvs and Packet, talking over loopback UDP sockets that the test binds itself. The FTP
 * tests start a Python FTP server on a port from FreePort, wait for it with Listening, and always
 * kill it and delete its directories in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CyneTra;
using LegacyHost;
using ozApplicationAPI;
using OzSnmpLibrary;
using Xunit;

namespace Legacy.Tests
{
    /// <summary>
    /// Runs the legacy applications as LegacyHost's app mode does (form post, messages, a given
    /// running time), each against a local counterpart: a UDP socket for SNMP, MariaDB through
    /// ODBC, a pyftpdlib FTP server. The forms need an X display (.ci/run starts Xvfb).
    /// </summary>
    public class LegacyAppsTests
    {
        /// <summary>
        /// ODBC connection string for the local MariaDB database, used both by the autoreply
        /// applications under test and by Sql.Exec when seeding the keywordresponse table.
        /// </summary>
        public const string Db = "Driver={MariaDB Unicode};Server=127.0.0.1;Database=legacy;Uid=legacy;Pwd=legacy;";

        /// <summary>
        /// Binding port 0 lets the operating system pick an unused port; the socket or listener is
        /// closed before returning so the server under test can bind that number itself.
        /// </summary>
        public static int FreePort(bool udp = false)
        {
            if (udp)
                using (UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    return ((IPEndPoint)u.Client.LocalEndPoint).Port;
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Splits each pair at its first '=', so "CBSMSOPTION1==" yields key CBSMSOPTION1 with
        /// value "=" and "TBSMSALERTTEXT=$HOST says $OID" keeps everything after the first '='. A
        /// pair with no '=' makes IndexOf return -1 and Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ozHashtable Settings(params string[] pairs)
        {
            ozHashtable settings = new ozHashtable();
            foreach (string pair in pairs)
                settings[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            return settings;
        }

        private static HostApplication Host(string name)
        {
            // Eight hex characters of a fresh GUID make the name unique per call, so each test
            // gets its own host and its own config directory.
            return new HostApplication("test-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        /// <summary>
        /// Each (sender, receiver, text) triple in receive becomes one "receive" entry, and RunApp
        /// gets the form post settings for menu and the number of seconds to keep the app running.
        /// </summary>
        private static bool Run(string className, HostApplication host, string menu, ozHashtable settings, int waitSeconds, params string[] receive)
        {
            List<string[]> receives = new List<string[]>();
            // The i + 2 bound stops at the last complete triple: six values give two messages (i =
            // 0 and 3), and a seventh, unpaired value is ignored.
            for (int i = 0; i + 2 < receive.Length; i += 3)
                receives.Add(new[] { "receive", receive[i], receive[i + 1], receive[i + 2] });
            return Program.RunApp((OzApplicationEventsImpl)Program.CreateModule(className), host, menu, settings, receives, waitSeconds);
        }

        /// <summary>
        /// Splits a byte array into consecutive top-level TLVs, moving pos by each TLV's
        /// TotalLength; an empty array gives an empty list. Calling it on the value of the outer
        /// message TLV gives version, community and PDU as elements 0, 1 and 2.
        /// </summary>
        public static List<SnmpTlv> Tlvs(byte[] value)
        {
            List<SnmpTlv> list = new List<SnmpTlv>();
            for (int pos = 0; pos < value.Length; pos += list[list.Count - 1].TotalLength)
                list.Add(SnmpUtil.ExtractNextTlv(value, pos));
            return list;
        }

        public static SnmpSequence Packet(byte[] datagram)
        {
            // The byte constructor decodes the datagram, and element 0 is the outer message
            // sequence, so callers read the PDU as element 2 and, inside it, request id 0, error
            // status 1 and bindings 3.
            return (SnmpSequence)new SnmpSequence(datagram).GetSnmpObjectAt(0);
        }

        // An SNMP v1 message of community "public" with one PDU of the given type binding oid to value.
        static SnmpSequence Message(byte pduType, SnmpObject requestId, string oid, SnmpObject value)
        {
            SnmpSequence binding = new SnmpSequence();
            binding.AddSnmpObject(new SnmpOid(oid));
            binding.AddSnmpObject(value);
            SnmpSequence bindings = new SnmpSequence();
            bindings.AddSnmpObject(binding);
            SnmpSequence pdu = new SnmpSequence(pduType);
            // Request id, then error status 0 and error index 0, then the binding list: the v1 PDU
            // field order that Packet's readers index into.
            pdu.AddSnmpObject(requestId);
            pdu.AddSnmpObject(new SnmpInteger(0));
            pdu.AddSnmpObject(new SnmpInteger(0));
            pdu.AddSnmpObject(bindings);
            SnmpSequence message = new SnmpSequence();
            // Version 0 marks the message as SNMP v1.
            message.AddSnmpObject(new SnmpInteger(0));
            message.AddSnmpObject(new SnmpOctetString("public"));
            message.AddSnmpObject(pdu);
            return message;
        }

        [Fact]
        public void SmsToSnmpTrapSendsV2cTrapWithTrapOidAndMessage()
        {
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A 10 second timeout makes Receive throw SocketException instead of hanging when
                // no trap arrives.
                receiver.Client.ReceiveTimeout = 10000;
                string port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port.ToString();
                HostApplication host = Host("trap");
                // A wait of 0 seconds lets the run return once the single received SMS has been
                // handled; both CHBSENDSMS flags are on, so sender and message text are both bound
                // into the trap.
                Assert.True(Run("ozAppSmsToSnmpTrap.Main", host, "SMS to SNMP Trap settings",
                    Settings("TBSNMPTRAPHOST=127.0.0.1", "TBSNMPTRAPPORT=" + port, "CBSNMPPROTOCOLVERSION=v2c", "TBCOMMUNITYNAME=public",
                        "TBGTC=6", "TBSTC=1", "TBTRAPOID=1.3.6.1.4.1.99999", "CHBSENDSMS1=on", "CHBSENDSMS2=on",
                        "TBSENDEROID=1.3.6.1.4.1.99999.1", "TBDATAOID=1.3.6.1.4.1.99999.2"),
                    0, "+36201111111", "+3610", "Door open"));
                IPEndPoint from = null;
                byte[] datagram = receiver.Receive(ref from);

                List<SnmpTlv> message = Tlvs(Tlvs(datagram)[0].Value);
                // The PDU is checked by its raw BER tag through Tlvs, 0xA7 being the v2 trap PDU,
                // because the decoded SnmpSequence is only reached by position.
                Assert.Equal(0xA7, message[2].Tag);
                SnmpSequence pdu = (SnmpSequence)Packet(datagram).GetSnmpObjectAt(2);
                // In a v2 trap PDU element 1 is the error status, expected to be 0.
                Assert.Equal(0, pdu.GetSnmpObjectAt(1).GetValue());
                SnmpSequence bindings = (SnmpSequence)pdu.GetSnmpObjectAt(3);
                // The first two bindings of a v2c trap are the uptime OID and the trap OID; the
                // data bindings from TBSENDEROID and TBDATAOID follow as bindings 2 and 3.
                Assert.Equal("1.3.6.1.2.1.1.3.0", ((SnmpSequence)bindings.GetSnmpObjectAt(0)).GetSnmpObjectAt(0).ToString());
                SnmpSequence trapOid = (SnmpSequence)bindings.GetSnmpObjectAt(1);
                Assert.Equal("1.3.6.1.6.3.1.1.4.1.0", trapOid.GetSnmpObjectAt(0).ToString());
                // The expected trap OID is TBTRAPOID followed by .0 and the specific trap code
                // TBSTC=1, giving 1.3.6.1.4.1.99999.0.1 for generic code 6.
                Assert.Equal("1.3.6.1.4.1.99999.0.1", trapOid.GetSnmpObjectAt(1).ToString());
                Assert.Equal("+36201111111", ((SnmpSequence)bindings.GetSnmpObjectAt(2)).GetSnmpObjectAt(1).ToString());
                Assert.Equal("Door open", ((SnmpSequence)bindings.GetSnmpObjectAt(3)).GetSnmpObjectAt(1).ToString());
            }
        }

        [Fact]
        public void SnmpAgentAnswersGetWithTheRequestId()
        {
            int port = FreePort(true);
            HostApplication host = Host("agent");
            string error;
            // With an empty menu no form post is made, so the agent's port and community are
            // written beforehand to snmpagent.txt in the host's config directory.
            Settings("TBSNMPAGENTPORT=" + port, "TBCOMMUNITYNAME=public").Save(Path.Combine(host.GetConfigDir(), "snmpagent.txt"), out error);
            // The agent runs for 3 seconds on a worker thread while the test acts as the SNMP
            // manager from this thread.
            Task<bool> running = Task.Run(() => Run("valsaRen.Main", host, "", new ozHashtable(), 3));

            SnmpSequence request = Message(SnmpUtil.SNMPGETREQUEST, new SnmpInteger(4242), "1.3.6.1.4.1.33355", new SnmpNull());
            using (UdpClient manager = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                manager.Client.ReceiveTimeout = 1000;
                byte[] reply = null;
                // The agent may not have bound its port yet, so the request is resent up to 10
                // times, each waiting 1 second; timeouts surface as SocketException and are
                // swallowed so the loop can try again.
                for (int i = 0; i < 10 && reply == null; i++)
                {
                    manager.Send(request.GetBerEncoding(), request.GetBerEncoding().Length, new IPEndPoint(IPAddress.Loopback, port));
                    try
                    {
                        IPEndPoint from = null;
                        reply = manager.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                    }
                }
                Assert.NotNull(reply);
                SnmpSequence pdu = (SnmpSequence)Packet(reply).GetSnmpObjectAt(2);
                // The reply must echo request id 4242, and its first binding must carry the value
                // "String" for OID 1.3.6.1.4.1.33355.
                Assert.Equal(4242, pdu.GetSnmpObjectAt(0).GetValue());
                Assert.Equal("String", ((SnmpSequence)((SnmpSequence)pdu.GetSnmpObjectAt(3)).GetSnmpObjectAt(0)).GetSnmpObjectAt(1).ToString());
            }
            // Waiting keeps the test from finishing while the agent run is still using the host.
            running.Wait();
        }

        [Fact]
        public void SnmpQueryPollsAgentAndSendsAlertWhenValueMatches()
        {
            using (UdpClient agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)agent.Client.LocalEndPoint).Port;
                // Fake agent: answers exactly one GET with a response that reuses the request's
                // own request id, read from PDU element 0, so the application can match it to its
                // query.
                Task answer = Task.Run(() =>
                {
                    agent.Client.ReceiveTimeout = 10000;
                    IPEndPoint from = null;
                    SnmpSequence request = Packet(agent.Receive(ref from));
                    SnmpSequence response = Message(SnmpUtil.SNMPGETRESPONSE, ((SnmpSequence)request.GetSnmpObjectAt(2)).GetSnmpObjectAt(0), "1.3.6.1.2.1.1.5.0", new SnmpOctetString("legacy-test"));
                    agent.Send(response.GetBerEncoding(), response.GetBerEncoding().Length, from);
                });
                HostApplication host = Host("query");
                // TBQUERYINTERVAL=1 polls every second for 3 seconds; CBSMSOPTION1 "=" with
                // TBSMS1VALUE legacy-test makes the returned string match, and $HOST and $OID in
                // the alert text become the agent host and the queried OID.
                Run("ozAppSnmpQuery.Main", host, "SNMP Query settings",
                    Settings("TBSNMPAGENTHOST=127.0.0.1", "TBSNMPAGENTPORT=" + port, "TBQUERYINTERVAL=1", "TBOID=1.3.6.1.2.1.1.5.0",
                        "CBSNMPPROTOCOLVERSION=v1", "TBCOMMUNITYNAME=public", "TBSMSALERTTEXT=$HOST says $OID", "TBTELEPHONENUMBERS=+36201111111",
                        "CHBSENDSMS1=on", "CBSMSOPTION1==", "TBSMS1VALUE=legacy-test"), 3);
                // Wait rethrows as AggregateException if the fake agent timed out before any
                // request arrived.
                answer.Wait();
                Assert.Equal("+36201111111", host.Sent[0].Receiver);
                Assert.Equal("127.0.0.1 says 1.3.6.1.2.1.1.5.0", host.Sent[0].MessageData);
            }
        }

        [Fact]
        public void SnmpQueryComparesNumbersAsNumbers()
        {
            using (UdpClient agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)agent.Client.LocalEndPoint).Port;
                Task answer = Task.Run(() =>
                {
                    agent.Client.ReceiveTimeout = 10000;
                    IPEndPoint from = null;
                    SnmpSequence request = Packet(agent.Receive(ref from));
                    // Answers with the integer 15, which is greater than 9 as a number but sorts
                    // before "9" as a string.
                    SnmpSequence response = Message(SnmpUtil.SNMPGETRESPONSE, ((SnmpSequence)request.GetSnmpObjectAt(2)).GetSnmpObjectAt(0), "1.3.6.1.4.1.99999.1", new SnmpInteger(15));
                    agent.Send(response.GetBerEncoding(), response.GetBerEncoding().Length, from);
                });
                HostApplication host = Host("query-number");
                Run("ozAppSnmpQuery.Main", host, "SNMP Query settings",
                    Settings("TBSNMPAGENTHOST=127.0.0.1", "TBSNMPAGENTPORT=" + port, "TBQUERYINTERVAL=1", "TBOID=1.3.6.1.4.1.99999.1",
                        "CBSNMPPROTOCOLVERSION=v1", "TBCOMMUNITYNAME=public", "TBSMSALERTTEXT=$HOST is over 9", "TBTELEPHONENUMBERS=+36201111111",
                        "CHBSENDSMS1=on", "CBSMSOPTION1=>", "TBSMS1VALUE=9"), 3);
                answer.Wait();
                // Exactly one alert is expected because the fake agent answers only the first
                // poll.
                Assert.Single(host.Sent);
                Assert.Equal("127.0.0.1 is over 9", host.Sent[0].MessageData);
            }
        }

        [Fact]
        public void VotingCountsKeywordsInAnyCaseAndAnswersUnknownOnes()
        {
            HostApplication host = Host("voting");
            // Keywords YES and NO come from TEXTBOX1 and TEXTBOX2; "yes please" must count as YES
            // despite its case, while "maybe" matches neither and gets the UNKOWNKEYWORD text sent
            // back to its sender.
            Assert.True(Run("welsaLio.Main", host, "Keywords", Settings("TEXTBOX1=YES", "TEXTBOX2=NO", "UNKOWNKEYWORD=Vote YES or NO"), 0,
                "+36201111111", "+3610", "yes please", "+36202222222", "+3610", "maybe"));
            Assert.Single(host.Sent);
            Assert.Equal("+36202222222", host.Sent[0].Receiver);
            Assert.Equal("Vote YES or NO", host.Sent[0].MessageData);

            // The second run reuses the same host, so the Results page must show the YES vote
            // counted by the first run.
            Run("welsaLio.Main", host, "Results", new ozHashtable(), 0);
            Assert.Contains("<TD>YES</TD><TD>1</TD>", host.Pages[0]);
        }

        [Fact]
        public void AutoreplyDatabaseAnswersFromTheDefaultScript()
        {
            // The table is emptied and seeded with a single row, so PRICE is the only keyword with
            // an answer.
            Assert.True(Sql.Exec("CREATE TABLE IF NOT EXISTS keywordresponse (keyword varchar(20), messagetext varchar(160))",
                "DELETE FROM keywordresponse", "INSERT INTO keywordresponse VALUES ('PRICE','Price is 10 EUR')"));
            HostApplication host = Host("autoreply");
            // SQLVALUEREPLACEFROM1/TO1 double each single quote before values go into SQL, so the
            // "o'clock" message must not break the query; it has no keyword row, so only the PRICE
            // message gets a reply.
            Assert.True(Run("zalreTix.Main", host, "Database setup", Settings("DBCONNECTIONTYPE=Odbc", "DBCONNECTIONSTRING=" + Db,
                    "SQLVALUEREPLACEFROM1='", "SQLVALUEREPLACETO1=''", "DATEFORMATSTRING=yyyy-MM-dd HH:mm:ss"), 0,
                "+36201111111", "+3610", "PRICE please", "+36202222222", "+3610", "o'clock"));
            Assert.Single(host.Sent);
            Assert.Equal("+36201111111", host.Sent[0].Receiver);
            Assert.Equal("Price is 10 EUR", host.Sent[0].MessageData);
        }

        [Fact]
        public void AutoreplyDatabaseTakesALowercaseSelectLineAsSql()
        {
            Assert.True(Sql.Exec("CREATE TABLE IF NOT EXISTS keywordresponse (keyword varchar(20), messagetext varchar(160))",
                "DELETE FROM keywordresponse", "INSERT INTO keywordresponse VALUES ('PRICE','Price is 10 EUR')"));
            HostApplication host = Host("autoreply-lower");
            string script = Path.Combine(host.GetConfigDir(), "lowercase.txt");
            // Script format: a line of "k" plus a keyword starts an entry, the following lines are
            // its SQL, and a blank line ends it. The select lines are lowercase on purpose; the
            // expected reply needs $1 to become PRICE and the selected messagetext to become the
            // message text.
            File.WriteAllText(script, "kHELP\nselect '$sender', count(*) from keywordresponse\n\nkPRICE\nselect '$sender', messagetext from keywordresponse where keyword='$1'\n");
            Assert.True(Run("zalreTix.Main", host, "Database setup", Settings("DBCONNECTIONTYPE=Odbc", "DBCONNECTIONSTRING=" + Db,
                    "SQLSCRIPTFILE=" + script, "SQLVALUEREPLACEFROM1='", "SQLVALUEREPLACETO1=''", "DATEFORMATSTRING=yyyy-MM-dd HH:mm:ss"), 0,
                "+36201111111", "+3610", "PRICE please"));
            Assert.Single(host.Sent);
            Assert.Equal("Price is 10 EUR", host.Sent[0].MessageData);
        }

        [Fact]
        public void AspNetScriptAnswersEveryMessage()
        {
            HostApplication host = Host("asp");
            // No settings are posted; the expected reply quotes the received text after a fixed
            // greeting.
            Assert.True(Run("fenbeVo.Main", host, "", new ozHashtable(), 0, "+36201111111", "+3610", "Hello ASP"));
            Assert.Equal("+36201111111", host.Sent[0].Receiver);
            Assert.StartsWith("Hello, the following message was received: Hello ASP.", host.Sent[0].MessageData);
        }

        [Fact]
        public void FtpToSmsSendsOutboxFilesAndStoresIncomingMessages()
        {
            // A fresh temp directory becomes the FTP root, holding the five folders that the
            // TB*BOX settings point at.
            string root = Path.Combine(Path.GetTempPath(), "legacy-ftp-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string dir in new[] { "inbox", "outbox", "sent", "failed", "delivered" })
                Directory.CreateDirectory(Path.Combine(root, dir));
            // An outbox file is named after the recipient number and holds the message text.
            File.WriteAllText(Path.Combine(root, "outbox", "+36201111111"), "Hello from FTP");
            int port = FreePort();
            // pyftpdlib serves root on loopback with write access (-w) for user legacy, so the app
            // can store, rename and delete files.
            using (Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root + " -u legacy -P legacy") { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    // Up to 50 tries 100 ms apart give the server about 5 seconds to start
                    // accepting connections.
                    for (int i = 0; i < 50 && !Listening(port); i++)
                        System.Threading.Thread.Sleep(100);
                    HostApplication host = Host("ftp");
                    Assert.True(Run("draneTec.Main", host, "FTP to SMS settings",
                        Settings("TBFTPADDRESS=127.0.0.1", "TBFTPPORT=" + port, "TBFTPUSERNAME=legacy", "TBFTPPASSWORD=legacy", "TBPERIOD=1",
                            "CBFILEFORMAT=Simple", "CBENCODING=utf8", "TBINBOX=/inbox", "TBOUTBOX=/outbox", "TBSENT=/sent", "TBFAILED=/failed", "TBDELIVERED=/delivered"),
                        1, "+36202222222", "+3610", "Incoming one"));
                    Assert.Equal("+36201111111", host.Sent[0].Receiver);
                    Assert.Equal("Hello from FTP", host.Sent[0].MessageData);
                    // After sending, the outbox file is expected under /sent with the same name.
                    Assert.True(File.Exists(Path.Combine(root, "sent", "+36201111111")));
                    // The incoming SMS is stored in /inbox as a file named after its receiving
                    // number, holding the text plus a newline.
                    Assert.Equal("Incoming one\n", File.ReadAllText(Path.Combine(root, "inbox", "+3610")));
                }
                finally
                {
                    // The server is killed and its root removed even when an assertion fails, so
                    // no process or directory outlives the test.
                    ftp.Kill();
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void FtpToSmsExtendedLeavesAnOutboxFileThatItCouldNotDownload()
        {
            string root = Path.Combine(Path.GetTempPath(), "legacy-ftpx-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The extended app also uses local folders, set below under this sibling path and
            // removed in finally.
            string local = root + "-local";
            foreach (string dir in new[] { "inbox", "outbox", "sent", "failed", "delivered" })
                Directory.CreateDirectory(Path.Combine(root, dir));
            File.WriteAllText(Path.Combine(root, "outbox", "+36201111111"), "Hello from FTP");
            int port = FreePort();
            // The FTP user may list, store, rename and delete, but not download: every download fails.
            string server = "import sys; from pyftpdlib.authorizers import DummyAuthorizer; from pyftpdlib.handlers import FTPHandler; from pyftpdlib.servers import FTPServer; " +
                "FTPHandler.authorizer = DummyAuthorizer(); FTPHandler.authorizer.add_user('legacy', 'legacy', sys.argv[2], perm='elwdfmMT'); " +
                "FTPServer(('127.0.0.1', int(sys.argv[1])), FTPHandler).serve_forever()";
            // The inline script gets the port as sys.argv[1] and the root as sys.argv[2].
            using (Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"" + server + "\" " + port + " " + root) { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    for (int i = 0; i < 50 && !Listening(port); i++)
                        System.Threading.Thread.Sleep(100);
                    HostApplication host = Host("ftpx-fail");
                    Assert.True(Run("oblaRix.Main", host, "<b>FTP to SMS Extended</b>",
                        Settings("TBFTPADDRESS=127.0.0.1", "TBFTPPORT=" + port, "TBFTPUSERNAME=legacy", "TBFTPPASSWORD=legacy", "TBPERIOD=1",
                            "CBFILEFORMAT=Simple", "CBSECURITYMODE=FTP", "TBINBOXFTP=/inbox", "TBOUTBOXFTP=/outbox", "TBSENTFTP=/sent", "TBFAILEDFTP=/failed", "TBDELIVEREDFTP=/delivered",
                            "TBINBOXLOCAL=" + local + "/inbox", "TBOUTBOXLOCAL=" + local + "/outbox", "TBSENTLOCAL=" + local + "/sent", "TBFAILEDLOCAL=" + local + "/failed", "TBDELIVEREDLOCAL=" + local + "/delivered"),
                        3));
                    // Since the download fails, nothing may be sent and the outbox file must stay
                    // on the server rather than being moved.
                    Assert.Empty(host.Sent);
                    Assert.True(File.Exists(Path.Combine(root, "outbox", "+36201111111")));
                }
                finally
                {
                    ftp.Kill();
                    Directory.Delete(root, true);
                    Directory.Delete(local, true);
                }
            }
        }

        /// <summary>
        /// Reports whether a TCP connection to the port on loopback succeeds; a refused connection
        /// raises SocketException and gives false.
        /// </summary>
        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient c = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
