/*
 * Drives the chat echo connection through the web GUI pages. An echo created by the install form
 * must answer a message sent from its chat view. The chat page's pushed scripts and its load
 * handler may only call functions defined in the embedded WebGui.js. The first test replaces the
 * connection manager singleton and the routing cache with fresh instances by reflection and starts
 * background processing. The pages are evaluated with hand-built request parameters whose session
 * user is a phone connection holding the conversation-host power.
 */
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
        // Swaps the private static singleton for a new instance made through its non-public
        // constructor, so connections left by other tests are gone; the routing cache gets an
        // empty rule manager the same way.
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        Loader_P2P.CreatePowersForUser();
        var install = new OzGPC_InstallSolo();
        // The install page shows a form whose data object is a new echo that has not yet been
        // added anywhere.
        install.Show(typeof(OzChatEcho));
        var form = Assert.IsType<OzGPC_GForm>(install.Content);
        var echo = Assert.IsType<OzChatEcho>(form.DataObject);
        // A random six-character suffix makes the echo's name unique among echoes created by
        // earlier tests in the process.
        echo.NameAtDomain = "echo" + Guid.NewGuid().ToString("N")[..6];
        var user = new AppConnectionTests.Phone { Name = "echouser" };
        user.PowerHost.CreatePower<OzPowerChat_ConversationHost>();
        // The user, the echo and the chat client are all added, started and connected before the
        // chat tab is opened.
        foreach (var c in new OzC[] { user, echo, OzChatClient.Instance })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
        }

        var chat = new OzGPC_ChatForC(echo);
        // IndexB builds the chat view for the session's user, with an empty form-data dictionary.
        chat.IndexB(new OzHttpRequestParams(null, chat, new OzHttpSession("echotab") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), chat.ID));
        var view = Assert.IsType<OzGPC_Conversation>(chat.Content);
        view.SendMessageFromGUI("hello");

        // The echo's answer is recognised as a conversation message from the echo's connection
        // carrying the same text.
        AppConnectionTests.WaitFor(() => view.Conversation.Messages.ToList().Any(m => m.FromConnection == echo.ID && m.Text == "hello"));
    }

    // The chat page (the AI app's, a connection's Chat tab) shows a message typed on it through
    // the script its balloon list pushes to the page: the script calls what the web GUI's script
    // defines.
    [Fact]
    public void MessageTypedOnTheChatPageIsPushedAsABalloonTheScriptShows()
    {
        Loader_P2P.CreatePowersForUser();
        var echo = new OzChatEcho { NameAtDomain = "echo" + Guid.NewGuid().ToString("N")[..6] };
        var user = new AppConnectionTests.Phone { Name = "pushuser" };
        user.PowerHost.CreatePower<OzPowerChat_ConversationHost>();
        foreach (var c in new OzC[] { user, echo })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
        }
        var session = new OzHttpSession("pushtab") { UserID = user.ID };
        var chat = new OzGPC_ChatForC(echo);
        chat.EvaluteToString(new OzHttpRequestParams(null, chat, session, new Dictionary<string, string>(), new OzHttpResp(), chat.ID));
        ((OzGPC_Conversation)chat.Content).SendMessageFromGUI("hello");

        // TakeExecutes yields the scripts queued for the page session, joined here into one
        // string.
        string pushed = string.Join(";", session.TakeExecutes());
        Assert.Contains("AppendToConversation('" + ((OzGPC_Conversation)chat.Content).BalloonList.ID + "'", pushed);
        using var gui = new StreamReader(typeof(OzGPC_BalloonList).Assembly.GetManifestResourceStream("Ozeki.WebGui.js")!);
        string script = gui.ReadToEnd();
        // The calls of the script itself, not those in the balloon's HTML (a JSON string in it).
        string calls = System.Text.RegularExpressions.Regex.Replace(pushed, @"""(?:[^""\\]|\\.)*""", "\"\"");
        // A call is a capitalised identifier before an opening parenthesis that does not follow a
        // word character, dot or $. Method calls such as x.Foo( and lower-case built-ins are
        // therefore skipped, and each call found must be defined as a function in WebGui.js.
        foreach (System.Text.RegularExpressions.Match call in System.Text.RegularExpressions.Regex.Matches(calls, @"(?<![\w.$])([A-Z]\w*)\("))
            Assert.Contains("function " + call.Groups[1].Value + "(", script);
    }

    // The chat page opens its balloon list with BalloonListOnLoad, which WebGui.js defines.
    [Fact]
    public void ChatPageLoadCallsWhatWebGuiJsDefines()
    {
        Loader_P2P.CreatePowersForUser();
        var echo = new OzChatEcho { NameAtDomain = "echo" + Guid.NewGuid().ToString("N")[..6] };
        var user = new AppConnectionTests.Phone { Name = "loaduser" };
        user.PowerHost.CreatePower<OzPowerChat_ConversationHost>();
        foreach (var c in new OzC[] { user, echo })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
        }
        var chat = new OzGPC_ChatForC(echo);
        chat.EvaluteToString(new OzHttpRequestParams(null, chat, new OzHttpSession("loadtab") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), chat.ID));

        using var gui = new StreamReader(typeof(OzGPC_BalloonList).Assembly.GetManifestResourceStream("Ozeki.WebGui.js")!);
        // The balloon list's OnLoad script must begin with a call to BalloonListOnLoad, which the
        // embedded script has to define.
        Assert.StartsWith("BalloonListOnLoad(", ((OzGPC_Conversation)chat.Content).BalloonList.OnLoad);
        Assert.Contains("function BalloonListOnLoad(", gui.ReadToEnd());
    }
}
