/*
 * Checks two kernel rules. First, a connection's power host returns null and adds nothing when the
 * connection's CanCreatePower refuses a type. Second, a message signed with a certificate verifies
 * only while its text is unchanged, and it cannot be signed with a certificate that has no private
 * key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class ChatKernelRulesTests
{
    class Device : OzC
    {
        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;
        public override OzThreadingModel ThreadModel() => OzThreadingModel.Disabled;
    }

    class RefusedPower : OzPower { }
    class TakenPower : OzPower { }

    class Picky : Device
    {
        /// <summary>
        /// Only RefusedPower is refused; every other type is allowed.
        /// </summary>
        public override bool CanCreatePower(Type t) => t != typeof(RefusedPower);
    }

    [Fact]
    public void ConnectionGetsNoPowerItRefuses()
    {
        var c = new Picky();

        Assert.Null(c.PowerHost.CreatePower(typeof(RefusedPower)));
        Assert.NotNull(c.PowerHost.CreatePower(typeof(TakenPower)));
        Assert.False(c.PowerHost.HasPower<RefusedPower>());
    }

    [Fact]
    public void MessageSignedWithCertificateVerifiesOnlyForItsText()
    {
        using var rsa = RSA.Create(2048);
        using var cert = new CertificateRequest("CN=chat", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var msg = new OzMessage("a@x", "b@x", "hello");

        Assert.True(msg.Sign(cert));
        Assert.True(msg.IsSignatureValid(cert));

        msg.Text = "hello!";
        Assert.False(msg.IsSignatureValid(cert));

        // Exporting as Cert keeps only the public part, so signing with it must return false.
        using var publicOnly = new X509Certificate2(cert.Export(X509ContentType.Cert));
        Assert.False(new OzMessage("a@x", "b@x", "x").Sign(publicOnly));
    }
}
