using System;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class ChatServerRulesTests
{
    [Fact]
    public void AnEncryptedChatMessageOpensWithItsOwnKeyOnly()
    {
        var keys = new OzRSAKeys(true, 1024);
        string crypted = OzRSAEncrypt.EncryptLarge(keys.PublicKey, "hello bob", System.Text.Encoding.UTF8);

        Assert.True(OzRSAEncrypt.DecryptLarge(new OzRSAKeys(keys.PrivateKey), crypted, out string text, out _, Convert.FromBase64String));
        Assert.Equal("hello bob", text);

        bool opened;
        try { opened = OzRSAEncrypt.DecryptLarge(new OzRSAKeys(true, 1024), crypted, out text, out _, Convert.FromBase64String) && text == "hello bob"; }
        catch (Exception) { opened = false; }
        Assert.False(opened);
    }
}
