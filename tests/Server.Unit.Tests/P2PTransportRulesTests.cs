using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The station-to-station PDUs of the P2P transport (006) as they go over a link: the JSON of
/// Encode, turned back into the same type by Decode through the type's command ID.
/// </summary>
public class P2PTransportRulesTests
{
    static T RoundTrip<T>(OzPDU_S2S pdu) where T : OzPDU_S2S
    {
        var decoded = Assert.IsType<T>(OzPDU_S2S.Decode(pdu.Encode(), out string error));
        Assert.Equal("", error);
        Assert.Equal(pdu.ID, decoded.ID);
        return decoded;
    }

    [Fact]
    public void HandshakePdusComeBackAsSentAndTheSwitchOfTheLinkManagerMatchesThem()
    {
        var welcome = new OzPDU_S2S_Welcome("alice.station") { Priority = 417, LinkID = "link1" };
        var w = RoundTrip<OzPDU_S2S_Welcome>(welcome);
        Assert.Equal(("alice.station", 417, "link1", welcome.ProtocolVersion), (w.MyStationID, w.Priority, w.LinkID, w.ProtocolVersion));
        Assert.Equal(OzPDU_S2S_Welcome.CommandID, w.Command);

        var ack = RoundTrip<OzPDU_S2S_WelcomeAck>(new OzPDU_S2S_WelcomeAck(welcome.ID, "bob.station", "alice.station", "PUB", "", "tcp://10.0.0.5:40000"));
        Assert.Equal((welcome.ID, "bob.station", "PUB", "tcp://10.0.0.5:40000"), (ack.ReferencedPduID, ack.MyStationID, ack.MyPublicKey, ack.YourEndpoint));

        var nack = RoundTrip<OzPDU_S2S_WelcomeNAck>(new OzPDU_S2S_WelcomeNAck(welcome.ID, "bob.station", "alice.station", "Version outdated"));
        Assert.Equal(("bob.station", "Version outdated"), (nack.MyStationID, nack.Reason));

        var keepalive = new OzPDU_S2S_Keepalive();
        RoundTrip<OzPDU_S2S_Keepalive>(keepalive);
        Assert.Equal(keepalive.ID, RoundTrip<OzPDU_S2S_KeepaliveAck>(new OzPDU_S2S_KeepaliveAck(keepalive.ID)).ReferencedPduID);
        Assert.Equal("b", RoundTrip<OzPDU_S2S_WelcomeDup>(new OzPDU_S2S_WelcomeDup("x", "a", "b")).YourStationID);
    }

    [Fact]
    public void DataIsAckedToItsSenderAndOnlyLongLivedPdusAreKeptForStoreAndForward()
    {
        var data = RoundTrip<OzPDU_S2S_Data>(new OzPDU_S2S_Data("alice.station", "bob.station", "payload"));
        Assert.Equal(("alice.station", "bob.station", "payload"), (data.FromStation, data.ToStation, data.Data));
        Assert.True(data.IsAckRequest());

        var ack = Assert.IsType<OzPDU_S2S_DataAck>(data.GetAck());
        Assert.Equal((data.ID, "alice.station"), (ack.ReferencedPduID, ack.ToStation));
        Assert.True(ack.IsAck());

        // A week of validity goes to the store-and-forward queue; a 5 minute ack or handshake does not.
        Assert.True(data.IsValidForStoreAndForward());
        Assert.False(ack.IsValidForStoreAndForward());
        Assert.False(new OzPDU_S2S_Welcome("a").IsValidForStoreAndForward());
        Assert.True(ack.IsValid());
    }

    // A connection's Sharing tab: sharing ticked and Ok stores the choice and says it is shared.
    [Fact]
    public void SharingTickedOnTheSharingTabIsStoredAndAnnounced()
    {
        var phone = new AppConnectionTests.Phone { Name = "share" + Guid.NewGuid().ToString("N")[..6] };
        var share = phone.PowerHost.CreatePower<OzPowerShare>();
        int shared = 0;
        share.OnShared += (s, e) => shared++;
        var admin = new OzHttpRequestParams(null, null, new OzHttpSession("sharetab") { UserID = OzUserAdmin.UserID_Admin }, new Dictionary<string, string>(), new OzHttpResp(), "");
        var form = (OzGPC_GForm)share.GetTabs(admin).Single().GPC;
        var post = new Dictionary<string, string> { [form.Name + "ShareConnectionFlag"] = "true" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, admin.Session, post, new OzHttpResp(), form.ID)));

        Assert.Equal((1, "on"), (shared, phone.PowerHost.PowerData["Shared"]));
    }

    [Fact]
    public void UnknownCommandsDecodeAsThePlainPduAndBrokenTextAsNothing()
    {
        Assert.Equal(typeof(OzPDU_S2S), OzPDU_S2S.Decode("{\"Command\":\"no-such-command\",\"ID\":\"1\"}", out _).GetType());
        Assert.Null(OzPDU_S2S.Decode("not json", out string error));
        Assert.NotEqual("", error);
    }

    // The keep-alive layer of a link's stack, both features off as a new layer has them: it still
    // tells its listeners (the stack, the status led) that it is connecting.
    [Fact]
    public void AKeepAliveLayerWithPingsAndReconnectOffStillReportsConnecting()
    {
        var layer = new OzP_KeepAlive(new OzConf_P_KeepAlive("Connection management")) { UseThread = false };
        bool connecting = false;
        layer.OnConnecting += (s, e) => connecting = true;
        layer.Connect();
        layer.Dispose();
        Assert.True(connecting);
    }

    // A link asked for before the link manager is started is kept as disconnected; the call returns.
    [Fact]
    public void AClientLinkAskedForBeforeTheManagerStartsIsKeptDisconnected()
    {
        OzFeatureBackground.Instance.Start();
        var manager = new OzLinkManager_TCP();
        manager.CreateClientLink("bob.station", "tcp://10.0.0.5:40000");
        Assert.Equal(OzConnectionState.Disconnected, manager.GetLink("bob.station").ConnectionState);
    }
}
