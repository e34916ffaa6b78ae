using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class EmailChatTests
{
    [Fact]
    public void TheEmailChatTypeIsOfferedAmongMessagingConnectionsWithItsThreeClients()
    {
        typeof(OzFeatureEmailChat).GetMethod("DoRegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(OzFeatureEmailChat.Instance, null);

        Assert.Contains(typeof(OzChatMailService), OzTypeSelector_Reg<OzC_Messaging>.GetRegisteredTypeList());
        Assert.Equal(new[] { typeof(OzC_ChatMail_IMAP), typeof(OzC_ChatMail_POP3), typeof(OzC_ChatMail_Gmail) },
            OzTypeSelector_Reg<OzChatMailService>.GetRegisteredTypeList());
    }

    // An e-mail shown in the chat client is read in a frame of its own: its HTML does not become
    // the chat page's markup.
    [Fact]
    public void AnEmailsHtmlBodyIsShownInAFrameOfItsOwn()
    {
        var mail = new OzMessage();
        mail.Tags.AddTag("Subject", "Lunch");
        mail.Tags.AddTag("HtmlBody", "<p>See you at <b>noon</b></p>");

        string html = OzChatClient_Reg_MessageToGPC.Instance.HtmlMessage(mail).GetHTML();

        Assert.DoesNotContain("<b>noon</b>", html);
        Assert.Contains("srcdoc=\"&lt;p&gt;See you at &lt;b&gt;noon&lt;/b&gt;&lt;/p&gt;\"", html);
    }
}
