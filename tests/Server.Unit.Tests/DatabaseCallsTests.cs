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
/// Database calls (061) on MariaDB (.ci/run creates the database ozekidb and its user): a row of
/// ozekicallsout makes the PBX call the phone registered as 1002, and the call's end is written
/// back into the row.
/// </summary>
[Collection("Connection manager")]
public class DatabaseCallsTests
{
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=ozekidb;Uid=ozekidb;Pwd=ozekidb;";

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
        for (int i = 0; i < 600 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>The SIP server of the PBX (the media SDK's PBXBase) on a free port, phones registering without a password.</summary>
    class Pbx : PBXBase
    {
        public Pbx() : base(21000, 21100) { SetListenPort("127.0.0.1", 0, Ozeki.Network.TransportType.Udp); }
        public IPBXCallFactory CallFactory => GetService<IPBXCallFactory>();
        protected override bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo) => false;
    }

    static string Receive(UdpClient phone)
    {
        var task = phone.ReceiveAsync();
        Assert.True(task.Wait(30000), "nothing arrived at the phone");
        return Encoding.UTF8.GetString(task.Result.Buffer);
    }

    static string Header(string message, string name) =>
        Regex.Match(message, "^" + name + ":[ \t]*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;

    [Fact]
    public void ARowOfTheCallsOutTableRingsExtension1002AndTheRowTakesTheCallsEnd()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        OzPbxCallManager.RegisterConstructorInDependencyGraph();
        OzApi_Commands.Instance.Add(new Ozeki.OzML.Factories.OzApi_RequestCommandFactory());
        foreach (var command in new[] { typeof(OzApi_Command_Delay), typeof(OzApi_Command_Speak), typeof(OzApi_Command_Hangup) })
            OzApi_Commands.AddCommand(command, OzApi_ExecutePbx.Instance);
        var pbx = new Pbx();
        int pbxPort = pbx.Core.LocalEndPoints[0].Port;
        typeof(OzFeaturePbxCallFactory).GetField("_callFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(OzFeaturePbxCallFactory.Instance, pbx.CallFactory);

        // Extension 1002: a phone on a UDP port of its own registers at the PBX.
        using var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int phonePort = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
        var pbxEndPoint = new IPEndPoint(IPAddress.Loopback, pbxPort);
        string register = "REGISTER sip:127.0.0.1 SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + phonePort + ";branch=z9hG4bKreg1002\r\nMax-Forwards: 70\r\n" +
            "From: <sip:1002@127.0.0.1>;tag=r1002\r\nTo: <sip:1002@127.0.0.1>\r\nCall-ID: reg1002\r\nCSeq: 1 REGISTER\r\n" +
            "Contact: <sip:1002@127.0.0.1:" + phonePort + ">\r\nExpires: 3600\r\nContent-Length: 0\r\n\r\n";
        phone.Send(Encoding.UTF8.GetBytes(register), pbxEndPoint);
        Assert.StartsWith("SIP/2.0 200", Receive(phone));

        // The connection with the tables of its own sample SQL.
        var calls = new OzC_DBCalls_MySQL { Name = "1450" };
        calls.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL { Server = "127.0.0.1", Port = 3306, Database = "ozekidb", UserID = "ozekidb", Password = "ozekidb" };
        string sample = (string)typeof(OzC_DBCalls_MySQL).GetMethod("GetSampleTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calls, null);
        Query("DROP TABLE IF EXISTS ozekicallsout");
        Query(Regex.Match(sample, @"CREATE TABLE ozekicallsout \(.*?\) charset=utf8;", RegexOptions.Singleline).Value);
        OzConnectionManager.Instance.Add(calls);
        calls.Start();
        calls.Connect();
        try
        {
            Query("INSERT INTO ozekicallsout (status, receiver, msg) VALUES ('send', @r, @m)", ("@r", "1002"), ("@m", "This is a test call."));

            // 1002 rings: the PBX's INVITE arrives; the phone rings, then declines.
            string invite = Receive(phone);
            Assert.StartsWith("INVITE sip:1002@127.0.0.1:" + phonePort, invite);
            Assert.Equal("sending", Query("SELECT status FROM ozekicallsout")[0][0]);
            string Reply(int code, string reason) => "SIP/2.0 " + code + " " + reason + "\r\nVia: " + Header(invite, "Via") + "\r\nFrom: " + Header(invite, "From") +
                "\r\nTo: " + Header(invite, "To") + ";tag=p1002\r\nCall-ID: " + Header(invite, "Call-ID") + "\r\nCSeq: " + Header(invite, "CSeq") + "\r\nContent-Length: 0\r\n\r\n";
            phone.Send(Encoding.UTF8.GetBytes(Reply(180, "Ringing")), pbxEndPoint);
            phone.Send(Encoding.UTF8.GetBytes(Reply(603, "Decline")), pbxEndPoint);

            string rejected = OzA_NiceTypeName.Get(CallState.Rejected);
            WaitFor(() => Query("SELECT status FROM ozekicallsout")[0][0] == rejected);
            Assert.NotNull(Query("SELECT endtime FROM ozekicallsout")[0][0]);
        }
        finally
        {
            calls.Disconnect();
            pbx.Stop();
        }
    }
}
