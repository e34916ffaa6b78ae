using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// The installer's packages (080): what the package signature check refuses.
public class StoreRulesTests
{
    // An .ozp as the Store app's offline upload reads it: part length, gzipped part, 256-byte
    // signature, signer certificate (none here).
    private static byte[] Package(OzProductSoftware part, byte[] signature)
    {
        byte[] compressed = OzGZIP.CompressToBytes(part.Serialize_Env_ToBytes());
        return BitConverter.GetBytes((ulong)compressed.Length).Concat(compressed).Concat(signature).ToArray();
    }

    [Fact]
    public void AnUnsignedPackageIsReadButItsSignatureDoesNotVerify()
    {
        var part = new OzProductSoftware();
        part.ProductHeader.Name = "Demo";
        part.ProductHeader.Version = "1.0.0";
        string path = Path.Combine(Path.GetTempPath(), "oz-unsigned-" + Guid.NewGuid().ToString("N") + ".ozp");
        File.WriteAllBytes(path, Package(part, new byte[256]));
        try
        {
            var fromFile = new OzProductSoftwareSigned(path);
            Assert.Equal("Demo v1.0.0", fromFile.Part.NamePlusVersion);
            Assert.False(fromFile.IsSignatureValid());

            var downloaded = new OzProductSoftwareSigned(File.ReadAllBytes(path));
            Assert.Equal("Demo v1.0.0", downloaded.Part.NamePlusVersion);
            Assert.False(downloaded.IsSignatureValid());
        }
        finally
        {
            File.Delete(path);
        }
    }
}
