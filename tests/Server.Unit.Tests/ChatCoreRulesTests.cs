/*
 * Exercises the station-to-station layer through a link that records what is sent and lets the
 * test inject received PDUs. A long data PDU is split into parts and fed back out of order through
 * the link. The parts must be joined into one received item, and every part must be acknowledged
 * to the sender. A second test checks that looking up an existing friendship returns the stored
 * one with its block intact. The first test uses the singleton OzLocalStation and a static
 * transport, so it removes its handler and stops the station in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The station-to-station layer of the chat core (172's OzLocalStation) between the chat client
/// and the links of the P2P transport.
/// </summary>
public class ChatCoreRulesTests
{
    /// <summary>
    /// Sends are only recorded, three of the events are never raised, and Receive raises
    /// OnDataReceived the way an arriving PDU would.
    /// </summary>
    class LinkStandIn : IOzP2P_S2S_Transport
    {
        public readonly List<(string To, OzPDU_S2S Pdu)> Sent = new();
        public void SendData(string toStationID, OzPDU_S2S data) => Sent.Add((toStationID, data));
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSent { add { } remove { } }
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSendFailed { add { } remove { } }
        public event EventHandler<OzP2PDataTransmitArgs> OnDataReceived;
        public event EventHandler<OzEventArgs<OzP2PLink>> OnLinkFree { add { } remove { } }
        public void Receive(string fromStationID, OzPDU_S2S pdu) => OnDataReceived?.Invoke(this, new OzP2PDataTransmitArgs(fromStationID, pdu));
    }

    [Fact]
    public void LongDataGoesInAckedPartsAndIsRaisedOnceJoinedAtTheReceivingStation()
    {
        string me = OzFeatureMyComputer.StationID;
        // 4000 entries such as chat 0; make the text far longer than one segment.
        string text = string.Concat(Enumerable.Range(0, 4000).Select(i => "chat " + i + ";"));
        var data = new OzPDU_S2S_Data("alice.station", me, text);

        var parts = OzLocalStation.Instance.SegmentIfNeccessary(data);
        Assert.True(parts.Count > 1);
        // Each part's payload must fit within SegmentSize.
        Assert.All(parts, p => Assert.True(((OzPDU_S2S_DataPart)p).DataPart.Length <= OzLocalStation.SegmentSize));

        var link = new LinkStandIn();
        // The station sends through this static transport, so the acknowledgements it produces
        // land in link.Sent.
        OzFeatureP2PS2S.S2S_Transport = link;
        var received = new List<OzP2PData>();
        EventHandler<OzEventArgs<OzP2PData>> onData = (s, e) => received.Add(e.Item);
        OzLocalStation.Instance.OnDataReceived += onData;
        try
        {
            OzLocalStation.Instance.Start();
            // The parts arrive as the link decodes them, in any order.
            foreach (OzPDU_S2S part in parts.AsEnumerable().Reverse())
                link.Receive("alice.station", OzPDU_S2S.Decode(part.Encode(), out _));
        }
        finally
        {
            OzLocalStation.Instance.OnDataReceived -= onData;
            OzLocalStation.Instance.Stop();
        }

        var joined = Assert.Single(received);
        Assert.Equal((data.ID, text), (joined.ID, joined.Data));
        // Each part is acknowledged once: the sorted IDs the acks refer to must equal the parts'
        // sorted IDs.
        Assert.Equal(parts.Select(p => p.ID).OrderBy(x => x), link.Sent.Select(x => ((OzPDU_S2S_DataPartAck)x.Pdu).ReferencedPduID).OrderBy(x => x));
        Assert.All(link.Sent, x => Assert.Equal(("alice.station", data.ID), (x.To, ((OzPDU_S2S_DataPartAck)x.Pdu).DataID)));
    }

    [Fact]
    public void AskingAgainForAFriendshipKeepsTheBlockOfOneSide()
    {
        var friendships = new OzFriendshipManager { FriendManager = new OzFriendManager() };
        var alice = new OzFriend("alice@example.com", "", "alice.station");
        var bob = new OzFriend("bob@example.com", "", "bob.station");
        var friendship = friendships.FindOrCreateFriendship(alice, bob, out bool created);
        Assert.True(created);
        // The block is set on the second friend's side and saved before the friendship is asked
        // for again.
        friendship.AccessAllowedByFriend2 = OzAccessType.Blocked;
        friendships.UpdateItem(friendship);

        var again = friendships.FindOrCreateFriendship(alice, bob, out created);

        Assert.False(created);
        Assert.Equal(OzAccessType.Blocked, again.AccessAllowedByFriend2);
    }
}
