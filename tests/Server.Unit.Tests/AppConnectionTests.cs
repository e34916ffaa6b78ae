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
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            lock (Got) Got.Add(task.Message);
            return OzProcResult.Success;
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
        starter.Disconnect();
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
}
