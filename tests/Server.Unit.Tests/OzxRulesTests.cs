using System.Reflection;
using Ozeki;
using OZX;
using Xunit;

namespace Server.Unit.Tests;

[Collection("Connection manager")]
public class OzxRulesTests
{
    static T Decode<T>(OzPDU_OZX pdu) where T : OzPDU_OZX
    {
        byte[] bytes = pdu.Encode();
        int offset = 0;
        var decoded = Assert.IsType<T>(OzPDU_OZX.Decode(bytes, ref offset));
        Assert.Equal(bytes.Length, offset);
        return decoded;
    }

    [Fact]
    public void SendDeliverAndReportPacketsComeBackAsSent()
    {
        // The receiving side makes its messages through the program's factory (OzFeatureOZX does this).
        OzMessageFactory.TakeOver();
        var message = new OzMessageX { ID = "m1", FromAddress = "+36209999999", ToAddress = "+36201111111", Text = "Árvíztűrő", IsDeliveryReportRequested = true };
        message.AddTag("Key", "Value");

        IOzxMessage sent = Decode<OzPDU_OZX_Send>(new OzPDU_OZX_Send { Message = message }).Message as IOzxMessage;
        Assert.NotNull(sent);
        Assert.Equal(("m1", "+36209999999", "+36201111111", "Árvíztűrő", true, false), (sent.ID, sent.FromAddress, sent.ToAddress, sent.Text, sent.IsDeliveryReportRequested, sent.IsViewReportRequested));
        Assert.Equal("Value", sent.GetTags()["Key"]);

        var date = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Local);
        var delivered = Decode<OzPDU_OZX_Send_DeliverySuccess>(new OzPDU_OZX_Send_DeliverySuccess { MessageID = "m1", DeliveryDate = date });
        Assert.Equal(("m1", date), (delivered.MessageID, delivered.DeliveryDate));
        var failed = Decode<OzPDU_OZX_Send_Failed>(new OzPDU_OZX_Send_Failed { MessageID = "m1", Reason = "No route", SendFailedDate = date });
        Assert.Equal(("m1", "No route", date), (failed.MessageID, failed.Reason, failed.SendFailedDate));

        // The acknowledgements carry the ID the sender matches its report by.
        Assert.Equal("m1", Decode<OzPDU_OZX_Send_DeliverySuccess_Resp>(new OzPDU_OZX_Send_DeliverySuccess_Resp { MessageID = "m1" }).MessageID);
        Assert.Equal("m1", Decode<OzPDU_OZX_Send_Success_Resp>(new OzPDU_OZX_Send_Success_Resp { MessageID = "m1" }).MessageID);
        // One whose ID is not read back is still read to the end of its stated length.
        Decode<OzPDU_OZX_Send_Viewed_Resp>(new OzPDU_OZX_Send_Viewed_Resp { MessageID = "m1" });

        // A packet without data is its command byte alone.
        Assert.Equal(new byte[] { OzPDU_OZX.Keepalive }, new OzPDU_OZX_Keepalive().Encode());
    }

    class Sender : OzC
    {
        public OzDeliveryReport Delivered;
        public override void ProcessDeliveryReport_Success(OzDeliveryReport report) => Delivered = report;
    }

    // Where the OZX user's messages go on: it takes them under a reference of its own, whose
    // delivery report the test then gives, and answers Success as the HTTP Server connection does.
    class Phone : OzC
    {
        public OzMessageDeliveryTask Got;
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzRouterDeliveryReport.Instance.CreateEntry(this, task, "P-" + task.ID, null);
            Got = task;
            return OzProcResult.Success;
        }
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    [Fact]
    public void MessageThroughTheOzxClientReachesTheOzxUserAndItsDeliveryReportComesBack()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        OzMessageFactory.TakeOver();
        OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
        int port = 19580;

        // As the install forms do: the user gets its name and password, then its ID.
        var user = new OzC_NetworkUserOZX { Username = "ozx1" };
        user.CreateNewID();
        OzConnectionManager.Instance.Add(user);
        user.Password = "pw";
        var sender = new Sender { Name = "sender" };
        var phone = new Phone { Name = "phone" };
        var client = new OzC_OZXClient { Name = "ozxclient" };
        client.Conf_C_OZXClient.TcpClientConfig.RemoteHost = "127.0.0.1";
        client.Conf_C_OZXClient.TcpClientConfig.RemotePort = port;
        client.Conf_C_OZXClient.Username = "ozx1";
        client.Conf_C_OZXClient.Password = "pw";
        var rules = (OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true);
        rules.Add(new[] { new OzRoutingRule("out", sender, client, OzRoutingAction.Move, false, false), new OzRoutingRule("on", user, phone, OzRoutingAction.Move, false, false) });
        OzRouter.UpdateCache(rules);
        foreach (var c in new OzC[] { sender, phone, client }) OzConnectionManager.Instance.Add(c);
        foreach (var c in new OzC[] { user, sender, phone, client }) c.Start();
        sender.Connect();
        phone.Connect();

        var service = new OzSrv_OZX();
        service.Conf_Srv_NetworkService.Port = port;
        service.Connect();
        WaitFor(() => service.ConnectionState == OzConnectionState.Connected);
        try
        {
            client.Connect();
            WaitFor(() => client.ConnectionState == OzConnectionState.Connected);

            var task = new OzMessageDeliveryTask(new OzMessage(sender.ID, "+36209999999", null, "+36201111111", "Hello"));
            sender.Msg.Out(task);
            // The client's own name stays on this side, so the user routes the message on by its rules.
            WaitFor(() => phone.Got != null);
            Assert.Equal(("Hello", "+36201111111"), (phone.Got.Message.Text, phone.Got.Message.ToAddress));

            OzRouterDeliveryReport.Instance.ProcessDeliveryReport(phone, new OzDeliveryReport(phone.ID, OzDeliveryReport.DeliveryStatusType.Delivered, "P-" + phone.Got.ID, "ok"));
            WaitFor(() => sender.Delivered != null);
            Assert.Equal(task.Message.ID, sender.Delivered.SubmitReference);
        }
        finally
        {
            client.Disconnect();
            service.Disconnect();
        }
    }
}
