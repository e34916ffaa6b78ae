/*
 * Checks local delivery of conversation messages. A message the user's connection sends to another
 * connection of this station must arrive there with the sender's ID, and nothing may come back to
 * the sender. A received notice from a participant must mark the sender's stored message as
 * delivered. The first test resets the connection manager and routing cache by reflection and runs
 * background processing, so delivery is awaited rather than checked at once.
 */
using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// A message typed into the conversation with a connection of this station (a connection's Chat
/// tab, the AI app's chat page) goes to that connection from the sender's connection.
/// </summary>
[Collection("Connection manager")]
public class ChatLocalDeliveryTests
{
    [Fact]
    public void ConversationMessageToAConnectionOfThisStationReachesIt()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        // A random suffix keeps these connection names apart from those of other tests in the same
        // process.
        string s = Guid.NewGuid().ToString("N")[..6];
        var user = new AppConnectionTests.Phone { Name = "user" + s };
        var device = new AppConnectionTests.Phone { Name = "device" + s };
        foreach (var c in new OzC[] { user, device })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
        }

        OzFriend me = OzFriend.CreateFromC(user);
        OzConversation conv = OzConversationManagerLocal.Instance.FindOrCreateConversation(me, OzFriend.CreateFromC(device));
        OzMessage msg = OzConversationMessageCreator.CreateOzMessage(conv, me);
        msg.Text = "on";
        // The message takes the GUI's send path to the peer on this station, and the user's
        // connection must receive nothing back.
        conv.CallOnMessageAddedFromGUI_SendToP2PNetwork(msg);

        AppConnectionTests.WaitFor(() => device.Got.Count > 0);
        Assert.Equal("on", device.Got[0].Text);
        Assert.Equal(user.ID, device.Got[0].FromConnection);
        Assert.Empty(user.Got);
    }

    [Fact]
    public void TheReceivedNoticeOfAParticipantMarksTheSentMessageDelivered()
    {
        string s = Guid.NewGuid().ToString("N")[..6];
        // Both friends carry this station's ID, so the conversation stays local.
        var alice = new OzFriend("alice" + s + "@localhost", "", OzFeatureMyComputer.StationID);
        var bob = new OzFriend("bob" + s + "@localhost", "", OzFeatureMyComputer.StationID);
        OzConversation conv = OzConversationManagerLocal.Instance.FindOrCreateConversation(alice, bob);
        OzMessage msg = OzConversationMessageCreator.CreateOzMessage(conv, alice);
        msg.Text = "hi";
        conv.Messages.Add(msg);

        // The notice names the sent message by conversation and message ID, with the other
        // participant as the receiving connection.
        var notice = new OzPDU_U2U_ChatMessage_Received { ConversationID = conv.ID, MessageID = msg.ID, ToConnection = bob.ConnectionID, ReceivedByConnection = bob.ConnectionID };
        notice.SetReceivedDate(DateTime.Now);
        // The notice is processed by a chat account whose name and domain match the first friend's
        // address.
        new OzChatAccount { Name = "alice" + s, Domain = "localhost" }.processFromUser_ChatMessage_Received(notice);

        Assert.Equal(OzMessageDeliveryStatus.Delivered, conv.Messages[msg.ID].DeliveryStatus);
    }
}
