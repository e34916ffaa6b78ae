/*
 * Runs real SIP signalling over loopback UDP against connections and PBX extensions of the server.
 * Each test starts a SIP server on a free port: a PBXBase subclass, or a bare SIPServerCore acting
 * as registrar and proxy. It then wires a connection or extension to that server, often after
 * swapping in a fresh connection-manager singleton by reflection. The test plays the phone by
 * hand-writing SIP requests and replies on a UdpClient. The static helpers run SQL, poll for a
 * condition, build replies from received requests, read one datagram, parse headers and measure
 * decoded RTP levels. The Collection attribute puts every test in one xUnit collection, so they
 * run one after another while sharing the process-wide singletons they reconfigure.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Ozeki;
using Ozeki.OzML.Commands;
using Ozeki.PBX;
using Ozeki.VoIP;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The connections that make calls through a SIP server: database calls (061) on MariaDB (.ci/run
/// creates the database ozekidb and its user), where a row of ozekicallsout makes the PBX call the
/// phone registered as 1002 and the call's end is written back into the row; the VoIP call
/// connection (078), which registers its SIP account and dials its number on each message; the
/// echo test (174), which sends a caller's RTP audio back; a conference room (174), which a caller
/// joins after its welcome; and a call the server puts through to a softphone's line (the Contact
/// ID receiver, 050), which rings and is answered.
/// </summary>
[Collection("Connection manager")]
public class PbxConnectionTests
{
    /// <summary>
    /// Same server, database and credentials that the first test gives the calls connection through
    /// its connection-string generator.
    /// </summary>
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=ozekidb;Uid=ozekidb;Pwd=ozekidb;";

    /// <summary>
    /// Opens a fresh connection for each statement and binds each (name, value) pair as a
    /// parameter. It returns every row as an array of column strings, with DBNull turned into null.
    /// Statements that produce no result set, such as DROP, CREATE or INSERT, come back as an empty
    /// list. For example, SELECT status on one fresh row gives [["sending"]].
    /// </summary>
    static List<string[]> Query(string sql, params (string, object)[] values)
    {
        using var con = new MySqlConnection(ConnectionString);
        con.Open();
        using var cmd = new MySqlCommand(sql, con);
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        using var r = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i).ToString()).ToArray());
        return rows;
    }

    static void WaitFor(Func<bool> done)
    {
        // Polls at most 600 times with 100 ms sleeps, which is about a minute. The final Assert
        // evaluates the condition once more, so a condition that became true during the last sleep
        // still passes, and a timeout fails the test here.
        for (int i = 0; i < 600 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>The SIP server of the PBX (the media SDK's PBXBase) on a free port, phones registering without a password.</summary>
    class Pbx : PBXBase
    {
        /// <summary>
        /// Listening on port 0 lets the operating system pick a free UDP port. Port reads that
        /// choice back, so parallel or leftover listeners never collide.
        /// </summary>
        public Pbx() : base(21000, 21100) { SetListenPort("127.0.0.1", 0, Ozeki.Network.TransportType.Udp); }
        /// <summary>
        /// Resolved from the PBX's own services. Tests inject it into OzFeaturePbxCallFactory by
        /// reflection, so feature-placed calls go out through this PBX.
        /// </summary>
        public IPBXCallFactory CallFactory => GetService<IPBXCallFactory>();
        /// <summary>
        /// Used for its SessionCreated event in the call-history test.
        /// </summary>
        public ICallManager CallManager => GetService<ICallManager>();
        public int Port => Core.LocalEndPoints[0].Port;
        protected override bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo) => false;
    }

    /// <summary>A phone registered (without a password) as number at the PBX, on a UDP port of its own.</summary>
    static UdpClient RegisteredPhone(string number, int pbxPort)
    {
        // Each phone binds its own free loopback port and advertises it in Via and Contact, so the
        // server's requests for this number come back to this socket.
        var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int phonePort = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
        // Branch, From tag and Call-ID are all derived from the number, so registrations of
        // different phones never look like the same transaction. For example, 1002 gives branch
        // z9hG4bKreg1002 and Call-ID reg1002.
        string register = "REGISTER sip:127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + phonePort + ";branch=z9hG4bKreg" + number + "\r\nMax-Forwards: 70\r\n" +
            "From: <sip:" + number + "@127.0.0.1>;tag=r" + number + "\r\nTo: <sip:" + number + "@127.0.0.1>\r\nCall-ID: reg" + number + "\r\nCSeq: 1 REGISTER\r\n" +
            "Contact: <sip:" + number + "@127.0.0.1:" + phonePort + ">\r\nExpires: 3600\r\nContent-Length: 0\r\n\r\n";
        phone.Send(Encoding.UTF8.GetBytes(register), new IPEndPoint(IPAddress.Loopback, pbxPort));
        // The first datagram back must be a final 200. A challenge or an error response fails the
        // registration here.
        Assert.StartsWith("SIP/2.0 200", Receive(phone));
        return phone;
    }

    /// <summary>The phone's answer to a request: its Via lines, From, To (with the phone's tag), Call-ID and CSeq.</summary>
    static string Reply(string request, int code, string reason, string extra = "")
    {
        // Copies every Via line in order, with trailing CR trimmed. The server matches a response
        // to its transaction by these lines.
        var vias = Regex.Matches(request, "^Via:.*?\r?$", RegexOptions.Multiline).Select(m => m.Value.TrimEnd('\r'));
        // A To tag is added only when the request has none, and it is always the same "phone".
        // Replies to one INVITE, such as 180 and then 200 or 603, therefore share one tag and
        // belong to one dialog.
        string to = Header(request, "To");
        // The extra headers go just before Content-Length, so each one must end with CRLF. Callers
        // that add a body patch the Content-Length themselves.
        return "SIP/2.0 " + code + " " + reason + "\r\n" + string.Join("\r\n", vias) + "\r\nFrom: " + Header(request, "From") +
            "\r\nTo: " + to + (to.Contains("tag=") ? "" : ";tag=phone") + "\r\nCall-ID: " + Header(request, "Call-ID") + "\r\nCSeq: " + Header(request, "CSeq") + "\r\n" + extra + "Content-Length: 0\r\n\r\n";
    }

    static string Receive(UdpClient phone, string after = null)
    {
        // Takes exactly one datagram. The after text only labels the failure message when nothing
        // arrives within 30 seconds.
        var task = phone.ReceiveAsync();
        Assert.True(task.Wait(30000), "nothing arrived at the phone after " + after);
        return Encoding.UTF8.GetString(task.Result.Buffer);
    }

    /// <summary>
    /// Reads the RTP packets that come to rtp until one carries sound (a level of 1000 or more) in
    /// the codec's G.711 law; each packet must come within waitMs.
    /// </summary>
    static void AssertSoundArrives(UdpClient rtp, Ozeki.Media.ICodec codec, int waitMs, string from, string silent)
    {
        // Tracks the largest absolute 16-bit sample seen so far. Reading stops as soon as it
        // reaches 1000, or after 500 packets.
        int loudest = 0;
        // Quiet packets before the speech starts do not fail the check. They only use up the
        // 500-packet allowance.
        for (int i = 0; i < 500 && loudest < 1000; i++)
        {
            var packet = rtp.ReceiveAsync();
            Assert.True(packet.Wait(waitMs), "no RTP came from " + from);
            // Strips the RTP header and decodes the G.711 payload into 16-bit PCM, two bytes per
            // sample.
            var pcm = codec.Decode(Ozeki.Media.RTPPacket.Decode(packet.Result.Buffer).Payload);
            // The cast to int before Math.Abs keeps -32768 from overflowing, because the absolute
            // value of that short does not fit in a short.
            for (int j = 0; j < pcm.Length / 2; j++) loudest = Math.Max(loudest, Math.Abs((int)BitConverter.ToInt16(pcm, 2 * j)));
        }
        Assert.True(loudest >= 1000, silent);
    }

    /// <summary>
    /// Case-insensitive and line-anchored, this captures the value after the colon and any blanks,
    /// without the trailing CR. When the header is absent, the unmatched group gives an empty
    /// string.
    /// </summary>
    static string Header(string message, string name) =>
        Regex.Match(message, "^" + name + ":[ \t]*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;

    /// <summary>
    /// A row with status 'send' is dialed to the registered phone. The phone rings and declines,
    /// and the test expects the rejected state and an end time in the row. A second row to an
    /// unregistered number must end with the not-found state and error text.
    /// </summary>
    [Fact]
    public void ARowOfTheCallsOutTableRingsExtension1002AndTheRowTakesTheCallsEnd()
    {
        // Replaces the private static singleton with a new instance built through the non-public
        // constructor. Connections added by earlier tests in this process are therefore gone.
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        // Background worker, call manager registration, the request command factory and the Delay,
        // Speak and Hangup commands are set up here. With this setup, those commands are executed
        // against the PBX.
        OzFeatureBackground.Instance.Start();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.OzApi_RequestCommandFactory());
        foreach (var command in new[] { typeof(OzApi_Command_Delay), typeof(OzApi_Command_Speak), typeof(OzApi_Command_Hangup) })
            OzApi_Commands.AddCommand(command, OzApi_ExecutePbx.Instance);
        var pbx = new Pbx();
        int pbxPort = pbx.Port;
        // Points the feature's private call factory at this test's PBX. Otherwise calls would be
        // placed through whatever factory an earlier test left there.
        typeof(OzFeaturePbxCallFactory).GetField("_callFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(OzFeaturePbxCallFactory.Instance, pbx.CallFactory);
        // Registering 1002 gives the PBX a contact to route the outgoing INVITE to.
        using var phone = RegisteredPhone("1002", pbxPort);
        var pbxEndPoint = new IPEndPoint(IPAddress.Loopback, pbxPort);

        // The connection with the tables of its own sample SQL.
        var calls = new OzC_DBCalls_MySQL { Name = "1450" };
        // These details name the same database and user as ConnectionString, so the connection and
        // Query see one table.
        calls.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL { Server = "127.0.0.1", Port = 3306, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };
        // Invokes the non-public GetSampleTable through reflection to get the connection's own
        // sample SQL.
        string sample = (string)typeof(OzC_DBCalls_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calls, null);
        // Dropping the table first means it is recreated with the sample's schema, and leftover
        // rows from an earlier run are not dialed.
        Query("DROP TABLE IF EXISTS ozekicallsout");
        // Singleline lets the lazy .*? span the newlines inside the column list, and it stops at
        // the first ") charset=utf8;". Only the CREATE TABLE statement of the sample is run.
        Query(Regex.Match(sample, @"CREATE TABLE ozekicallsout \(.*?\) charset=utf8;", RegexOptions.Singleline).Value);
        // The table exists before the connection is added, started and connected.
        OzConnectionManager.Instance.Add(calls);
        calls.Start();
        calls.Connect();
        try
        {
            // The receiver and message are bound as parameters. 'send' is the status the
            // connection picks rows up by.
            Query("INSERT INTO ozekicallsout (status, receiver, msg) VALUES ('send', @r, @m)", ("@r", "1002"), ("@m", "This is a test call."));

            // 1002 rings: the PBX's INVITE arrives; the phone rings, then declines.
            string invite = Receive(phone);
            // The Request-URI carries the port from the phone's registered Contact. This shows the
            // PBX routed the call to the registration.
            Assert.StartsWith("INVITE sip:1002@127.0.0.1:" + ((IPEndPoint)phone.Client.LocalEndPoint).Port, invite);
            // By the time the INVITE reaches the phone, the row has already been moved out of
            // 'send'.
            Assert.Equal("sending", Query("SELECT status FROM ozekicallsout")[0][0]);
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 180, "Ringing")), pbxEndPoint);
            // 603 is a final response, so the call ends rejected without being answered.
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 603, "Decline")), pbxEndPoint);

            // Compares against the display text the connection writes for the state, not a
            // literal, so the check follows OzA_NiceTypeName.
            string rejected = OzA_NiceTypeName.Get(CallState.Rejected);
            // The row is written back asynchronously, hence the polling.
            WaitFor(() => Query("SELECT status FROM ozekicallsout")[0][0] == rejected);
            Assert.NotNull(Query("SELECT endtime FROM ozekicallsout")[0][0]);

            // A number no phone is registered as: the call ends NotFound, and so does the row.
            Query("INSERT INTO ozekicallsout (status, receiver, msg) VALUES ('send', @r, @m)", ("@r", "1009"), ("@m", "This is a test call."));
            string notFound = OzA_NiceTypeName.Get(CallState.NotFound);
            // The list pattern matches only a row of exactly two columns. It binds status and
            // errormsg and requires both to be the not-found texts.
            WaitFor(() => Query("SELECT status, errormsg FROM ozekicallsout WHERE receiver = '1009'")[0] is [var status, var error] && status == notFound && error == OzA_NiceTypeName.Get(CallError.NotFound));
        }
        finally
        {
            // Runs even when an assertion failed, so the connection stops and the PBX releases its
            // port before the next test.
            calls.Disconnect();
            pbx.Stop();
        }
    }

    /// <summary>
    /// The HTTP API's OzML Call (an IVR extension has the PBX call a number): the phone rings, and
    /// only once it answers does the call's OzML run on it (here it hangs up).
    /// </summary>
    [Fact]
    public void AnOzMLCallRunsItsCommandsOnlyOnceTheCalledPhoneAnswers()
    {
        OzFeatureBackground.Instance.Start();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        // Adds Hangup only when no factory for it exists yet. This avoids registering it a second
        // time when an earlier test in this process already did.
        if (OzApi_Commands.Instance.FindFactory("Hangup") == null)
            OzApi_Commands.AddCommand(typeof(OzApi_Command_Hangup), OzApi_ExecutePbx.Instance);
        var pbx = new Pbx();
        // Calls started by the OzML Call command go out through this test's PBX.
        typeof(OzFeaturePbxCallFactory).GetField("_callFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(OzFeaturePbxCallFactory.Instance, pbx.CallFactory);
        using var phone = RegisteredPhone("1003", pbx.Port);
        var pbxEndPoint = new IPEndPoint(IPAddress.Loopback, pbx.Port);
        // The script only hangs up, so the BYE that follows shows the script ran. RingTime bounds
        // how long the phone may ring.
        var call = new OzApi_Command_Call { Dialed = "1003", RingTime = 20, ResponseOzML = "<Response><Hangup/></Response>" };
        try
        {
            // The context's user is an IVR extension named 9000, which stands as the calling
            // party.
            call.Start(new OzApi_Context { User = new OzC_PbxExtension_Ivr { Name = "9000" } });

            string invite = Receive(phone);
            Assert.StartsWith("INVITE sip:1003@", invite);
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 180, "Ringing")), pbxEndPoint);
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 200, "OK")), pbxEndPoint);

            // The answer is acknowledged (not cancelled), then the call's OzML hangs up.
            Assert.StartsWith("ACK ", Receive(phone, "200"));
            // This BYE is sent only after the answer, which is what the test name claims.
            Assert.StartsWith("BYE ", Receive(phone, "ACK"));
        }
        finally
        {
            pbx.Stop();
        }
    }

    /// <summary>
    /// An OzML Call whose answered call gets no script (no ResponseOzML, and no OzML from Url)
    /// completes at once and hangs the call up in its clean-up: that hang-up sends no finished
    /// notification of its own.
    /// </summary>
    [Fact]
    public void AnOzMLCallWithoutAScriptHangsUpWithoutAFinishedNotification()
    {
        OzFeatureBackground.Instance.Start();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        var pbx = new Pbx();
        typeof(OzFeaturePbxCallFactory).GetField("_callFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(OzFeaturePbxCallFactory.Instance, pbx.CallFactory);
        using var phone = RegisteredPhone("1004", pbx.Port);
        var pbxEndPoint = new IPEndPoint(IPAddress.Loopback, pbx.Port);
        // FinishedUrl is set so that a finished notification would be produced if the hang-up
        // raised one. There is no ResponseOzML.
        var call = new OzApi_Command_Call { Dialed = "1004", RingTime = 20, FinishedUrl = "http://127.0.0.1/finished" };
        var notifications = new List<object>();
        // Notifications may be raised on another thread, so the list is only touched under its
        // lock.
        call.OnNotification += (s, e) => { lock (notifications) notifications.Add(e.Notification); };
        bool completed = false;
        call.OnCompleted += (s, e) => completed = true;
        try
        {
            call.Start(new OzApi_Context { User = new OzC_PbxExtension_Ivr { Name = "9000" } });

            string invite = Receive(phone);
            // The phone answers straight away with 200 and sends no 180.
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 200, "OK")), pbxEndPoint);
            Assert.StartsWith("ACK ", Receive(phone, "200"));
            Assert.StartsWith("BYE ", Receive(phone, "ACK"));
            // Waiting for completion first means any notification raised during clean-up is
            // already in the list before it is checked.
            WaitFor(() => completed);
            lock (notifications) Assert.DoesNotContain(notifications, n => n is OzApi_CommandResult_Call);
        }
        finally
        {
            pbx.Stop();
        }
    }

    [Fact]
    public void AVoIPCallConnectionRegistersItsAccountAndDialsItsNumberOnAMessage()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        // The SIP server (registrar and proxy) the account registers at: 1777 registers without a
        // password, then every request is challenged and checked against 1779's password.
        string password = null;
        // AuthenticationRequired reads the captured password at request time. While it is null, no
        // request is challenged. Once it is set, every request is challenged and the digest is
        // checked against it.
        var sip = new SIPServerCore
        {
            Realm = "pbx",
            AuthenticationRequired = (user, request) => password != null,
            Authenticate = (info, request) => new AuthenticationResult(DigestAuthentication.Check(info, password)),
        };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbxEndPoint = sip.LocalEndPoints[0];
        // Registers while password is still null, so the phone gets in without a challenge.
        using var phone = RegisteredPhone("1777", pbxEndPoint.Port);
        // Set before the account connects, so its REGISTER and INVITE are challenged and must
        // answer with p1779.
        password = "p1779";
        var voip = new OzC_VoIPCall { Name = "voipalert" };
        OzConnectionManager.Instance.Add(voip);
        ((OzConf_VoIPCall)voip.Config).SipAccount = new SIPAccount(true, "1779", "1779", "1779", "p1779", "127.0.0.1", pbxEndPoint.Port);
        voip.Start();
        voip.Connect();
        try
        {
            // Registered with the digest answer to the PBX's challenge.
            WaitFor(() => voip.ConnectionState == OzConnectionState.Connected);

            // Delivering a message to the connection is what makes it dial.
            voip.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", voip.ID, voip.ID, "Alarm")));
            // (The server passes on the acknowledgement of its challenge to the INVITE.)
            string invite;
            // ACKs the server passes on are skipped until the INVITE arrives.
            do invite = Receive(phone); while (invite.StartsWith("ACK"));
            Assert.StartsWith("INVITE sip:1777@", invite);
            // Answered, the base connection hangs up at once.
            int phonePort = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
            // The Contact tells the connection where to send its in-dialog BYE. The next check
            // expects the BYE addressed to this phone's port.
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 200, "OK", "Contact: <sip:1777@127.0.0.1:" + phonePort + ">\r\n")), pbxEndPoint);
            string next;
            // The ACK for the 200 may arrive first, so ACKs are skipped.
            do next = Receive(phone, invite); while (next.StartsWith("ACK"));
            Assert.StartsWith("BYE sip:1777@127.0.0.1:" + phonePort, next);
            // The BYE goes out before the call's Completed reaches the connection: disconnecting
            // before then clears the call under its state handler.
            WaitFor(() => typeof(OzC_VoIPCall).GetField("Call", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(voip) == null);
        }
        finally
        {
            voip.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void AVoIPCallConnectionDialsAgainAfterABusyCall()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        // Nothing is challenged, so the account registers and dials without a password.
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbxEndPoint = sip.LocalEndPoints[0];
        using var phone = RegisteredPhone("1777", pbxEndPoint.Port);
        var voip = new OzC_VoIPCall { Name = "voipbusy" };
        OzConnectionManager.Instance.Add(voip);
        ((OzConf_VoIPCall)voip.Config).SipAccount = new SIPAccount(true, "1779", "1779", "1779", "", "127.0.0.1", pbxEndPoint.Port);
        voip.Start();
        voip.Connect();
        try
        {
            WaitFor(() => voip.ConnectionState == OzConnectionState.Connected);
            voip.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", voip.ID, voip.ID, "Alarm")));
            string invite = Receive(phone);
            Assert.StartsWith("INVITE sip:1777@", invite);
            // 486 is a final busy response, so the call ends without being answered.
            phone.Send(Encoding.UTF8.GetBytes(Reply(invite, 486, "Busy Here")), pbxEndPoint);
            // The busy call is over, so the next alert dials again.
            WaitFor(() => typeof(OzC_VoIPCall).GetField("Call", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(voip) == null);
            voip.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", voip.ID, voip.ID, "Alarm")));
            string next;
            // Keeps reading until an INVITE with a different Call-ID arrives. Retransmissions of
            // the first INVITE carry its Call-ID, so only a new call ends the loop, and Receive's
            // timeout fails the test otherwise.
            do next = Receive(phone, "the second alert"); while (!next.StartsWith("INVITE") || Header(next, "Call-ID") == Header(invite, "Call-ID"));
        }
        finally
        {
            voip.Disconnect();
            sip.Stop();
        }
    }

    /// <summary>The VoIP alert call (050): answered, its text is spoken (espeak-ng) into the call as G.711 RTP to the callee's SDP, then it hangs up.</summary>
    [Fact]
    public void TheVoIPAlertCallSpeaksItsTextAsRtpToTheAnsweringPhoneThenHangsUp()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbxEndPoint = sip.LocalEndPoints[0];
        using var phone = RegisteredPhone("1777", pbxEndPoint.Port);
        using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // The desktop implementation has the playback configuration used below: text to speech
        // with a fixed sentence.
        var voip = new OzC_VoIPCall_DesktopImp { Name = "voipspeak" };
        OzConnectionManager.Instance.Add(voip);
        var config = (OzConf_VoIPCall_DesktopImp)voip.Config;
        config.SipAccount = new SIPAccount(true, "1779", "1779", "1779", "", "127.0.0.1", pbxEndPoint.Port);
        config.PlaybackSource = OzPlaybackSource.TextToSpeech;
        config.TextToSpeech = "Alarm in the server room.";
        voip.Start();
        voip.Connect();
        try
        {
            WaitFor(() => voip.ConnectionState == OzConnectionState.Connected);
            voip.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", voip.ID, voip.ID, "Alarm")));
            string invite = Receive(phone);
            Assert.StartsWith("INVITE sip:1777@", invite);
            // The SDP offers only static RTP payload type 8, which is PCMA (A-law), on the rtp
            // socket's port. The spoken audio must arrive there in A-law.
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + ((IPEndPoint)rtp.Client.LocalEndPoint).Port + " RTP/AVP 8\r\n";
            // Contact is the phone's own endpoint string (address:port), so the BYE can reach this
            // socket.
            string ok = Reply(invite, 200, "OK", "Contact: <sip:1777@" + phone.Client.LocalEndPoint + ">\r\nContent-Type: application/sdp\r\n");
            // Reply always writes Content-Length 0, so it is replaced by the body's length. The
            // SDP is ASCII, so its character count equals its byte count.
            phone.Send(Encoding.UTF8.GetBytes(ok.Replace("Content-Length: 0", "Content-Length: " + sdp.Length) + sdp), pbxEndPoint);

            // The spoken text arrives as A-law packets with a level.
            AssertSoundArrives(rtp, new Ozeki.Media.CodecG711ALaw(), 10000, "the VoIP call", "the text came silent");
            string next;
            // ACKs are skipped. After the text has been spoken, a BYE must follow.
            do next = Receive(phone, "200"); while (next.StartsWith("ACK"));
            Assert.StartsWith("BYE sip:1777@", next);
        }
        finally
        {
            voip.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void TheEchoTestSendsTheCallersRtpAudioBack()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        // Registers the extension manager's constructor so the PBX can resolve calls to extension
        // 800. No phone registers here: the INVITE is sent straight to the PBX port.
        OzPbxExtensionManager.RegisterConstructorInDependencyGraph();
        var echo = new OzC_PbxExtension_EchoTest("800");
        OzConnectionManager.Instance.Add(echo);
        // DirectEcho is set so that received RTP is sent back.
        echo.configEcho.EchoTestType = OzEchoTestType.DirectEcho;
        var pbx = new Pbx();
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int sipPort = ((IPEndPoint)phone.Client.LocalEndPoint).Port, rtpPort = ((IPEndPoint)rtp.Client.LocalEndPoint).Port;
        // Offers static payload type 0, which is PCMU (mu-law), on the rtp socket's port.
        string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + rtpPort + " RTP/AVP 0\r\n";
        string invite = "INVITE sip:800@127.0.0.1:" + pbx.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + sipPort + ";branch=z9hG4bKe1\r\nMax-Forwards: 70\r\n" +
            "From: <sip:1001@127.0.0.1>;tag=e1\r\nTo: <sip:800@127.0.0.1>\r\nCall-ID: echo1\r\nCSeq: 1 INVITE\r\nContact: <sip:1001@127.0.0.1:" + sipPort + ">\r\n" +
            "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
        try
        {
            phone.Send(Encoding.UTF8.GetBytes(invite), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            string ok;
            // Provisional responses are skipped until the 200 arrives.
            do ok = Receive(phone, "INVITE"); while (!ok.StartsWith("SIP/2.0 200"));
            // The SDP body starts after the first blank line. The port of its first media line is
            // where the echo test receives RTP.
            int echoPort = SDPMessage.Parse(ok.Substring(ok.IndexOf("\r\n\r\n") + 4)).Media[0].Port;
            // 20 ms of a 1 kHz tone in mu-law.
            var tone = new byte[320];
            // 160 samples at 8 kHz last 20 ms. sin(2πi/8) repeats every 8 samples, which is 1 kHz,
            // with a peak of 8000. For example, i=2 gives sin(π/2)=1, which is 8000.
            for (int i = 0; i < 160; i++) BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * i / 8))).CopyTo(tone, 2 * i);
            var payload = new Ozeki.Media.CodecG711uLaw().Encode(tone);
            // Payload type 0 matches the offered PCMU.
            var packet = new Ozeki.Media.RTPPacket { PayloadType = 0, SequenceNumber = 1, SSRCIdentifier = 7 };
            packet.SetPayload(payload, payload.Length);
            rtp.Send(packet.Bytes, packet.Bytes.Length, new IPEndPoint(IPAddress.Loopback, echoPort));

            var back = rtp.ReceiveAsync();
            // Only the first RTP packet back is examined.
            Assert.True(back.Wait(5000), "no RTP came back");
            var pcm = new Ozeki.Media.CodecG711uLaw().Decode(Ozeki.Media.RTPPacket.Decode(back.Result.Buffer).Payload);
            // The threshold 7000 lies under the 8000 peak, which leaves room for mu-law companding
            // loss while still rejecting silence.
            Assert.Contains(Enumerable.Range(0, pcm.Length / 2), i => Math.Abs(BitConverter.ToInt16(pcm, 2 * i)) > 7000);
        }
        finally
        {
            pbx.Stop();
        }
    }

    /// <summary>An IVR with its default script answers a call when its script speaks into it: 200, the spoken text as RTP, then the BYE.</summary>
    [Fact]
    public void AnIvrAnswersItsCallAndSpeaksItsScriptAsRtp()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzPbxExtensionManager.RegisterConstructorInDependencyGraph();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        // The IVR's default script needs Delay and Speak executed against the PBX.
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Delay), OzApi_ExecutePbx.Instance);
        OzApi_Commands.AddCommand(typeof(OzApi_Command_Speak), OzApi_ExecutePbx.Instance);
        var pbx = new Pbx();
        var ivr = new OzC_PbxExtension_Ivr("1822");
        OzConnectionManager.Instance.Add(ivr);
        ivr.Connect();
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int sipPort = ((IPEndPoint)phone.Client.LocalEndPoint).Port, rtpPort = ((IPEndPoint)rtp.Client.LocalEndPoint).Port;
        string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + rtpPort + " RTP/AVP 0\r\n";
        string invite = "INVITE sip:1822@127.0.0.1:" + pbx.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + sipPort + ";branch=z9hG4bKi1\r\nMax-Forwards: 70\r\n" +
            "From: <sip:1820@127.0.0.1>;tag=i1\r\nTo: <sip:1822@127.0.0.1>\r\nCall-ID: ivr1\r\nCSeq: 1 INVITE\r\nContact: <sip:1820@127.0.0.1:" + sipPort + ">\r\n" +
            "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
        try
        {
            phone.Send(Encoding.UTF8.GetBytes(invite), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            string answer;
            // Provisional responses are skipped. The first final response must be the 200.
            do answer = Receive(phone, "INVITE"); while (answer.StartsWith("SIP/2.0 1"));
            Assert.StartsWith("SIP/2.0 200", answer);
            // The caller offered PCMU, so the spoken script is decoded as mu-law.
            AssertSoundArrives(rtp, new Ozeki.Media.CodecG711uLaw(), 10000, "the IVR", "the script's text came silent");
            string next;
            // The phone never ACKs, so the 200 may be retransmitted. Those repeats are skipped
            // until the IVR's request arrives.
            do next = Receive(phone, "200"); while (next.StartsWith("SIP/2.0 200"));
            // The BYE goes to the caller's Contact, user 1820.
            Assert.StartsWith("BYE sip:1820@", next);
        }
        finally
        {
            ivr.Disconnect();
            pbx.Stop();
        }
    }

    /// <summary>
    /// A conference room: a second caller still hearing its welcome when the only participant leaves
    /// (so the room is torn down) joins a room of its own once the welcome ends.
    /// </summary>
    [Fact]
    public void ACallerWhoseWelcomeEndsAfterTheLastParticipantLeftJoinsTheConference()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzPbxExtensionManager.RegisterConstructorInDependencyGraph();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        var pbx = new Pbx();
        var room = new OzC_PbxExtension_ConferenceRoom("1870");
        OzConnectionManager.Instance.Add(room);
        room.Connect();
        using var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // Builds a body-less INVITE to room 1870, with branch, tag and Call-ID derived from the
        // caller number. For example, 1871 gives Call-ID conf1871.
        string Invite(UdpClient phone, string from) => "INVITE sip:1870@127.0.0.1:" + pbx.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + ((IPEndPoint)phone.Client.LocalEndPoint).Port +
            ";branch=z9hG4bKc" + from + "\r\nMax-Forwards: 70\r\nFrom: <sip:" + from + "@127.0.0.1>;tag=c" + from + "\r\nTo: <sip:1870@127.0.0.1>\r\nCall-ID: conf" + from + "\r\nCSeq: 1 INVITE\r\n" +
            "Contact: <sip:" + from + "@127.0.0.1:" + ((IPEndPoint)phone.Client.LocalEndPoint).Port + ">\r\nContent-Length: 0\r\n\r\n";
        try
        {
            first.Send(Encoding.UTF8.GetBytes(Invite(first, "1871")), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            string ok;
            do ok = Receive(first, "INVITE"); while (!ok.StartsWith("SIP/2.0 200"));
            // The first caller is in the room only once the participant count reaches 1.
            WaitFor(() => room.ActiveParticipants == 1);

            second.Send(Encoding.UTF8.GetBytes(Invite(second, "1872")), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            string answer;
            // The second caller is answered while its welcome is still playing.
            do answer = Receive(second, "INVITE"); while (!answer.StartsWith("SIP/2.0 200"));
            // The first caller hangs up while the second hears its welcome.
            string bye = "BYE sip:1870@127.0.0.1:" + pbx.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + ((IPEndPoint)first.Client.LocalEndPoint).Port + ";branch=z9hG4bKcbye\r\n" +
                "Max-Forwards: 70\r\nFrom: <sip:1871@127.0.0.1>;tag=c1871\r\nTo: " + Header(ok, "To") + "\r\nCall-ID: conf1871\r\nCSeq: 2 BYE\r\nContent-Length: 0\r\n\r\n";
            first.Send(Encoding.UTF8.GetBytes(bye), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            // The only participant left, so the count drops to zero.
            WaitFor(() => room.ActiveParticipants == 0);

            // Once the second caller's welcome ends, it joins and the count returns to 1.
            WaitFor(() => room.ActiveParticipants == 1);
        }
        finally
        {
            room.Disconnect();
            pbx.Stop();
        }
    }

    /// <summary>A call from phone 1001 to the echo test is kept in Call history with 1001 as its source.</summary>
    [Fact]
    public void ACallToTheEchoTestHasTheCallingPhoneAsItsSourceInCallHistory()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzPbxExtensionManager.RegisterConstructorInDependencyGraph();
        var echo = new OzC_PbxExtension_EchoTest("801");
        OzConnectionManager.Instance.Add(echo);
        var pbx = new Pbx();
        ISession session = null;
        // Captures the session the PBX creates for the incoming INVITE.
        pbx.CallManager.SessionCreated += (s, e) => session = e.Item;
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int sipPort = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
        string invite = "INVITE sip:801@127.0.0.1:" + pbx.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + sipPort + ";branch=z9hG4bKh1\r\nMax-Forwards: 70\r\n" +
            "From: <sip:1001@127.0.0.1>;tag=h1\r\nTo: <sip:801@127.0.0.1>\r\nCall-ID: history1\r\nCSeq: 1 INVITE\r\nContact: <sip:1001@127.0.0.1:" + sipPort + ">\r\nContent-Length: 0\r\n\r\n";
        try
        {
            phone.Send(Encoding.UTF8.GetBytes(invite), new IPEndPoint(IPAddress.Loopback, pbx.Port));
            // Only a provisional response is awaited, so the entry is built while the call is
            // still being set up.
            Assert.StartsWith("SIP/2.0 1", Receive(phone, "INVITE"));

            // As OzSessionEx.Log saves the call's entry on each of its state changes.
            Assert.Equal("1001", new OzCallHistoryEntry(session).Source);
        }
        finally
        {
            pbx.Stop();
        }
    }

    [Fact]
    public void ACallToASoftphonesLineRingsAndIsAnsweredThere()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbxEndPoint = sip.LocalEndPoints[0];
        // The receiver registers as 1002 at the server, which then proxies calls for 1002 to it.
        var receiver = new OzC_ContactIDReceiver { Name = "cidline" };
        OzConnectionManager.Instance.Add(receiver);
        ((OzConf_SipAccount_ContactIDReceiver)receiver.Config).SipAccount = new SIPAccount(true, "1002", "1002", "1002", "", "127.0.0.1", pbxEndPoint.Port);
        receiver.Start();
        receiver.Connect();
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int port = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
        // Builds the caller's requests in one dialog. The method and CSeq vary, and once the 200
        // arrives, the receiver's To tag is appended.
        string Request(string method, int cseq, string toTag) => method + " sip:1002@127.0.0.1:" + pbxEndPoint.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + port + ";branch=z9hG4bKs" + cseq +
            "\r\nMax-Forwards: 70\r\nFrom: <sip:1001@127.0.0.1>;tag=s1\r\nTo: <sip:1002@127.0.0.1>" + toTag + "\r\nCall-ID: soft1\r\nCSeq: " + cseq + " " + method +
            "\r\nContact: <sip:1001@127.0.0.1:" + port + ">\r\nContent-Length: 0\r\n\r\n";
        try
        {
            // Calls are sent only after registration, since the server needs the receiver's
            // contact to route the INVITE.
            WaitFor(() => receiver.ConnectionState == OzConnectionState.Connected);
            phone.Send(Encoding.UTF8.GetBytes(Request("INVITE", 1, "")), pbxEndPoint);
            // The receiver rings first, then answers with an SDP that has an audio line.
            Assert.StartsWith("SIP/2.0 180", Receive(phone, "INVITE"));
            string ok = Receive(phone, "180");
            Assert.StartsWith("SIP/2.0 200", ok);
            Assert.Contains("m=audio ", ok);

            // Takes ";tag=..." to the end of the To value, which is the receiver's dialog tag that
            // ACK and BYE must carry.
            string tag = Header(ok, "To").Substring(Header(ok, "To").IndexOf(";tag="));
            // The ACK keeps CSeq 1 of the INVITE. The BYE uses CSeq 2 and must be answered with
            // 200.
            phone.Send(Encoding.UTF8.GetBytes(Request("ACK", 1, tag)), pbxEndPoint);
            phone.Send(Encoding.UTF8.GetBytes(Request("BYE", 2, tag)), pbxEndPoint);
            Assert.StartsWith("SIP/2.0 200", Receive(phone, "BYE"));
        }
        finally
        {
            receiver.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void TheAIPhoneAnswersACallPutThroughToItSpeaksItsWelcomeAndTakesTheCallersSpeech()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        var pbxEndPoint = sip.LocalEndPoints[0];
        // The welcome is spoken by espeak-ng; no Whisper model file is here, so speech to text fails.
        var tts = new OzAIModel_TTS { Name = "aiphone-tts", Voice = new Ozeki.Media.VoiceInfo("en", "Default") };
        // Points the model at a file in the temp folder that the test never creates.
        var stt = new OzAIModel_STT { Name = "aiphone-stt", modelPath = Path.Combine(Path.GetTempPath(), "ozeki-no-whisper-model.bin") };
        // The model manager is a shared singleton, so the finally block removes both models again.
        OzAIModelManager.Instance.Add(tts);
        OzAIModelManager.Instance.Add(stt);
        var aiPhone = new OzC_AIPhone { Name = "1500" };
        OzConnectionManager.Instance.Add(aiPhone);
        // The AI phone registers as 1500, and the caller dials that number through the server.
        aiPhone.ConfigOfConnection.SipAccount = new SIPAccount(true, "1500", "1500", "1500", "", "127.0.0.1", pbxEndPoint.Port);
        aiPhone.TTSModel = tts;
        aiPhone.STTModel = stt;
        aiPhone.Start();
        aiPhone.Connect();
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int port = ((IPEndPoint)phone.Client.LocalEndPoint).Port, rtpPort = ((IPEndPoint)rtp.Client.LocalEndPoint).Port;
        string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + rtpPort + " RTP/AVP 0\r\n";
        // The branch combines CSeq and method, so the ACK's branch differs from the INVITE's.
        // Content-Type is written only when there is a body.
        string Request(string method, int cseq, string toTag, string body = "") => method + " sip:1500@127.0.0.1:" + pbxEndPoint.Port + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + port + ";branch=z9hG4bKai" + cseq + method +
            "\r\nMax-Forwards: 70\r\nFrom: <sip:1001@127.0.0.1>;tag=a1\r\nTo: <sip:1500@127.0.0.1>" + toTag + "\r\nCall-ID: aiphone1\r\nCSeq: " + cseq + " " + method +
            "\r\nContact: <sip:1001@127.0.0.1:" + port + ">\r\n" + (body == "" ? "" : "Content-Type: application/sdp\r\n") + "Content-Length: " + body.Length + "\r\n\r\n" + body;
        string speechDir = Path.Combine(ZenbeNex.DataDir, "AI", "SpeechToText");
        // Counts the files already in the speech folder, so only a file written during this call
        // satisfies the later wait.
        int recorded = Directory.Exists(speechDir) ? Directory.GetFiles(speechDir).Length : 0;
        try
        {
            WaitFor(() => aiPhone.ConnectionState == OzConnectionState.Connected);
            phone.Send(Encoding.UTF8.GetBytes(Request("INVITE", 1, "", sdp)), pbxEndPoint);
            string ok;
            do ok = Receive(phone, "INVITE"); while (!ok.StartsWith("SIP/2.0 200"));
            // The AI phone's RTP port is taken from the first media line of its SDP answer.
            int aiPort = SDPMessage.Parse(ok.Substring(ok.IndexOf("\r\n\r\n") + 4)).Media[0].Port;
            string tag = Header(ok, "To").Substring(Header(ok, "To").IndexOf(";tag="));
            // The ACK carries the AI phone's To tag and completes the dialog before audio is
            // checked.
            phone.Send(Encoding.UTF8.GetBytes(Request("ACK", 1, tag)), pbxEndPoint);

            // The welcome message comes back as speech: G.711 packets with a level.
            AssertSoundArrives(rtp, new Ozeki.Media.CodecG711uLaw(), 30000, "the AI phone", "the welcome came back silent");

            // The caller speaks (1.5 s of a tone, then 1 s of silence): the utterance is written for
            // speech to text, whose model cannot start without its file.
            for (int i = 0; i < 125; i++)
            {
                var tone = new byte[320];
                // Only the first 75 packets get the tone. The rest stay all-zero PCM, which
                // encodes as silence. 75 × 20 ms is 1.5 s and 50 × 20 ms is 1 s.
                for (int j = 0; j < 160 && i < 75; j++) BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * j / 8))).CopyTo(tone, 2 * j);
                var payload = new Ozeki.Media.CodecG711uLaw().Encode(tone);
                // Sequence numbers count from 1, and timestamps advance 160 per packet, which is
                // 20 ms at 8 kHz.
                var packet = new Ozeki.Media.RTPPacket { PayloadType = 0, SequenceNumber = (ushort)(i + 1), Timestamp = (uint)(160 * i), SSRCIdentifier = 9 };
                packet.SetPayload(payload, payload.Length);
                rtp.Send(packet.Bytes, packet.Bytes.Length, new IPEndPoint(IPAddress.Loopback, aiPort));
                Thread.Sleep(5);
            }
            // A new file in the speech folder shows the utterance was cut out and written.
            WaitFor(() => Directory.Exists(speechDir) && Directory.GetFiles(speechDir).Length > recorded);
            // The model stays not started, because its file is absent.
            Assert.False(stt.IsStarted);
        }
        finally
        {
            aiPhone.Disconnect();
            sip.Stop();
            OzAIModelManager.Instance.Remove(tts);
            OzAIModelManager.Instance.Remove(stt);
        }
    }
}
