/*
 * Tests Contact ID alarm transport end to end, along with the message rules. In the end-to-end
 * tests, a phone connection, a sender and a receiver share a fresh connection manager. A routing
 * cache moves messages from the phone to the sender and from the receiver back to the phone. Both
 * Contact ID lines use SIP accounts at an in-process SIP server on a loopback port that asks for
 * no authentication. An alarm counts as carried when the phone gets the same text back, while the
 * remaining tests check the checksum digit and which value strings parse.
 */
using System.Net;
using System.Reflection;
using Ozeki;
using Ozeki.VoIP;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Contact ID alarms (050): sender and receiver register their lines at a SIP server, a message routed
/// to the Contact ID sender is dialled to the receiver's line (a line of this process, so the call
/// is carried inside it), carried as DTMF tones in the call's audio, checked and passed on by the
/// receiver; and the
/// rules of the "ACCT MT Q XYZ GG CCC" message and its checksum digit.
/// </summary>
[Collection("Connection manager")]
public class ContactIdTests
{
    [Fact]
    public void TheReceiverPassesOnTheAlarmTheSenderWasGiven()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var phone = new AppConnectionTests.Phone { Name = "panel" };
        var sender = new OzC_ContactIDSender { Name = "cidsender" };
        var receiver = new OzC_ContactIDReceiver { Name = "cidreceiver" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        // Rule to sends the phone's messages to the sender, and rule back returns what the
        // receiver passes on to the phone, so the round trip shows the alarm crossed the call.
        rules.Add(new[] { new OzRoutingRule("to", phone, sender, OzRoutingAction.Move, false, false), new OzRoutingRule("back", receiver, phone, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        // Port 0 lets the server pick a free port, which is read back from LocalEndPoints and
        // given to both accounts.
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        int port = sip.LocalEndPoints[0].Port;
        foreach (var c in new OzC[] { phone, receiver, sender })
            OzConnectionManager.Instance.Add(c);
        ((OzConf_SipAccount_ContactIDReceiver)receiver.Config).SipAccount = new SIPAccount(true, "1777", "1777", "1777", "", "127.0.0.1", port);
        ((OzConf_SipAccount_ContactIDSender)sender.Config).SipAccount = new SIPAccount(true, "1779", "1779", "1779", "", "127.0.0.1", port);
        // Connections are added before their SIP accounts are set and started only afterwards, so
        // each starts with the account set here.
        foreach (var c in new OzC[] { phone, receiver, sender })
        {
            c.Start();
            c.Connect();
        }
        try
        {
            AppConnectionTests.WaitFor(() => receiver.ConnectionState == OzConnectionState.Connected && sender.ConnectionState == OzConnectionState.Connected);
            // In the summary's layout the fields are ACCT 1234, MT 18, Q 1, XYZ 131, GG 01 and CCC
            // 015.
            AppConnectionTests.Send(phone, "1234 18 1 131 01 015");

            AppConnectionTests.WaitFor(() => phone.Got.Count > 0, 30);
            Assert.Equal("1234 18 1 131 01 015", phone.Got[0].Text);
        }
        finally
        {
            // Both lines are disconnected and the server stopped even on failure, so later tests
            // do not meet live registrations on this port.
            sender.Disconnect();
            receiver.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void AnAlarmGivenBeforeTheSenderRegisteredIsDialledOnceItHas()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        var phone = new AppConnectionTests.Phone { Name = "firstpanel" };
        var sender = new OzC_ContactIDSender { Name = "cidfirst" };
        var receiver = new OzC_ContactIDReceiver { Name = "cidfirstreceiver" };
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        // Only the back rule exists, because the alarm is handed straight to the sender instead of
        // being routed from the phone.
        rules.Add(new[] { new OzRoutingRule("back", receiver, phone, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, 0));
        int port = sip.LocalEndPoints[0].Port;
        foreach (var c in new OzC[] { phone, receiver, sender })
            OzConnectionManager.Instance.Add(c);
        ((OzConf_SipAccount_ContactIDReceiver)receiver.Config).SipAccount = new SIPAccount(true, "1777", "1777", "1777", "", "127.0.0.1", port);
        ((OzConf_SipAccount_ContactIDSender)sender.Config).SipAccount = new SIPAccount(true, "1781", "1781", "1781", "", "127.0.0.1", port);
        // The sender is not started or connected here, so it has no registered line when the alarm
        // is given.
        foreach (var c in new OzC[] { phone, receiver })
        {
            c.Start();
            c.Connect();
        }
        try
        {
            AppConnectionTests.WaitFor(() => receiver.ConnectionState == OzConnectionState.Connected);
            // The first alarm finds no softphone yet: it starts the registration and waits for it.
            sender.SendAlarmNotification(new List<ContactIdAlarm> { ContactIdAlarm.FromValueString("1234 18 1 131 01 015") });

            AppConnectionTests.WaitFor(() => phone.Got.Count > 0, 30);
            Assert.Equal("1234 18 1 131 01 015", phone.Got[0].Text);
        }
        finally
        {
            sender.Disconnect();
            receiver.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void TheSenderRegistersAtAServerThatStartsListeningAfterIt()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        int port;
        // A UDP socket on port 0 gets a free port and is closed at once, so the SIP server can
        // bind that port later.
        using (var probe = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        var sender = new OzC_ContactIDSender { Name = "cidlate" };
        OzConnectionManager.Instance.Add(sender);
        ((OzConf_SipAccount_ContactIDSender)sender.Config).SipAccount = new SIPAccount(true, "1780", "1780", "1780", "", "127.0.0.1", port);
        sender.Start();
        sender.Connect();
        // The Server starts the lines before the PBX listens: the first REGISTER finds no one.
        Thread.Sleep(1000);
        var sip = new SIPServerCore { AuthenticationRequired = (user, request) => false };
        sip.Listen(new IPEndPoint(IPAddress.Loopback, port));
        try
        {
            // The sender can only be connected here if a later attempt reached the server that
            // began listening after it.
            AppConnectionTests.WaitFor(() => sender.ConnectionState == OzConnectionState.Connected);
        }
        finally
        {
            sender.Disconnect();
            sip.Stop();
        }
    }

    [Fact]
    public void TheChecksumDigitMakesTheDigitSumAMultipleOfFifteen()
    {
        // Spaces are dropped and the checksum becomes the sixteenth digit, with each 0 counted as
        // 10 in the sum.
        var alarm = ContactIdAlarm.FromValueString("1234 18 1 131 01 015");

        // 1+2+3+4+1+8+1+1+3+1+10+1+10+1+5 = 52; 52 + 8 = 60.
        Assert.Equal("1234181131010158", alarm.ToMessage());
        // A sum that is already a multiple of 15 takes 15, sent as 'F'.
        Assert.Equal('F', ContactIdAlarm.FromValueString("1111 18 1 110 01 003").ToMessage()[15]);
        // The same digits ending in 7 fail the check, so FromMessage returns null, while ending in
        // 8 they parse with event code 131.
        Assert.Null(ContactIdAlarm.FromMessage("1234181131010157"));
        Assert.Equal("131", ContactIdAlarm.FromMessage("1234181131010158").EventCode);
    }

    [Theory]
    [InlineData("1234:18:1:131:01:015:8", true)]
    [InlineData("1234:18:1:131:01:015:7", false)]
    [InlineData("123 18 1 131 01 015", false)]
    [InlineData("1234 18 2 131 01 015", false)]
    [InlineData("1234 17 1 131 01 015", false)]
    [InlineData("1234 18 1 13X 01 015", false)]
    [InlineData("alarm", false)]
    public void OnlyAWellFormedMessageIsRead(string text, bool read)
    {
        // Colons act as separators like spaces, and a seventh field is a checksum that must match:
        // 8 is read and 7 is not. A 3-digit account, MT 17, Q 2, a letter in the event code and
        // free text are all rejected.
        Assert.Equal(read, ContactIdAlarm.FromValueString(text) != null);
    }
}
