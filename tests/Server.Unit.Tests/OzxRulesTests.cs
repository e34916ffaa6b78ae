using Ozeki;
using OZX;
using Xunit;

namespace Server.Unit.Tests;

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

        // A packet without data is its command byte alone.
        Assert.Equal(new byte[] { OzPDU_OZX.Keepalive }, new OzPDU_OZX_Keepalive().Encode());
    }
}
