using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The chat echo installed from the Chat Server's install form answers what its Chat tab sends.
/// </summary>
[Collection("Connection manager")]
public class ChatEchoTests
{
    [Fact]
    public void EchoInstalledFromItsFormAnswersHelloOnItsChatTab()
    {
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        Loader_P2P.CreatePowersForUser();
        var install = new OzGPC_InstallSolo();
        install.Show(typeof(OzChatEcho));
        var form = Assert.IsType<OzGPC_GForm>(install.Content);
        var echo = Assert.IsType<OzChatEcho>(form.DataObject);
        echo.NameAtDomain = "echo" + Guid.NewGuid().ToString("N")[..6];
        var user = new AppConnectionTests.Phone { Name = "echouser" };
        user.PowerHost.CreatePower<OzPowerChat_ConversationHost>();
        foreach (var c in new OzC[] { user, echo, OzChatClient.Instance })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
        }

        var chat = new OzGPC_ChatForC(echo);
        chat.IndexB(new OzHttpRequestParams(null, chat, new OzHttpSession("echotab") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), chat.ID));
        var view = Assert.IsType<OzGPC_Conversation>(chat.Content);
        view.SendMessageFromGUI("hello");

        AppConnectionTests.WaitFor(() => view.Conversation.Messages.ToList().Any(m => m.FromConnection == echo.ID && m.Text == "hello"));
    }
}
