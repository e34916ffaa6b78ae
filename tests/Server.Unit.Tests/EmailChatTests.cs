/*
 * Checks that registering the e-mail chat feature's types lists the chat mail service among
 * messaging connection types, with exactly three client types under it in a fixed order.
 */
using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class EmailChatTests
{
    [Fact]
    public void TheEmailChatTypeIsOfferedAmongMessagingConnectionsWithItsThreeClients()
    {
        // DoRegisterTypes is non-public, so it is called through reflection on the singleton; the
        // second Assert.Equal also checks the order of the list.
        typeof(OzFeatureEmailChat).GetMethod("DoRegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(OzFeatureEmailChat.Instance, null);

        Assert.Contains(typeof(OzChatMailService), OzTypeSelector_Reg<OzC_Messaging>.GetRegisteredTypeList());
        Assert.Equal(new[] { typeof(OzC_ChatMail_IMAP), typeof(OzC_ChatMail_POP3), typeof(OzC_ChatMail_Gmail) },
            OzTypeSelector_Reg<OzChatMailService>.GetRegisteredTypeList());
    }
}
