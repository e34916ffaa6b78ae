/*
 * Checks small kernel helpers on their own. It covers the license code manager's answers for codes
 * nothing verified, RSA signing and checking through OzFeatureEncryption, and the CyneTraStrings
 * routines that cut values off the front of a command line or split address strings. Each license
 * test uses a manager rooted in a fresh temporary folder, which is removed afterwards; a failure
 * to delete it is ignored.
 */
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class KernelSurfaceTests
{
    [Fact]
    public void LicenseCodesThatWereNeverActivatedGiveNoLicense()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-licenses-" + Guid.NewGuid().ToString("N"));
        try
        {
            var licenses = OzLicenseCodeManager.CreateInstance(dir);
            // An empty folder holds no codes, so there is no best code and the state is
            // NotLicensed.
            Assert.Null(licenses.GetBestLicenseCode("OZ2PBX"));
            Assert.Equal(OzLicenseState.NotLicensed, licenses.GetLicenseState("OZ2PBX"));

            // A stored code that nothing verified: no license, no limits.
            licenses.Add(new OzLicenseCode { SerialNumber = "OZ2PBX-1234-5678", ActivationCode = "OZ2PBX;EXT:500;TPM;000000;SIG" });
            Assert.Null(licenses.GetBestLicenseCode("OZ2PBX"));
            Assert.Equal(OzLicenseState.NotLicensed, licenses.GetLicenseState("OZ2PBX"));
            // Limits come only from a license that counts, so the unverified code's EXT value does
            // not show here.
            Assert.Equal(0, licenses.GetIntLimitation("EXT"));

            // A trial stays a trial.
            licenses.Add(new OzLicenseCode { SerialNumber = "OZ2PBX-PBX-TRIAL-LICENSE", ActivationCode = "OZ2PBX;EXT:10,P:" + DateTime.Now.AddDays(7).ToString("yyyy.MM.dd.") + ";TPM;0;0" });
            Assert.Equal(OzLicenseState.Trial, licenses.GetLicenseState("OZ2PBX"));
            // Even as a trial, the code gives no EXT limit through GetIntLimitation.
            Assert.Equal(0, licenses.GetIntLimitation("EXT"));
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    [Fact]
    public void SignatureCheckRefusesTamperedAndUnsignedTexts()
    {
        // A fresh 2048-bit key pair is made on each run; a second pair made below stands for a key
        // that did not sign.
        var keys = new OzRSAKeys(true, 2048);
        Assert.True(OzFeatureEncryption.Sign("hash*DEVICE*2030-01-01", keys.PrivateKey, out string signature));

        Assert.True(OzFeatureEncryption.IsSignatureValid("hash*DEVICE*2030-01-01", signature, keys.PublicKey));
        // Only the date differs from the signed text, and that alone must make the check fail.
        Assert.False(OzFeatureEncryption.IsSignatureValid("hash*DEVICE*2099-01-01", signature, keys.PublicKey));
        Assert.False(OzFeatureEncryption.IsSignatureValid("hash*DEVICE*2030-01-01", "", keys.PublicKey));
        Assert.False(OzFeatureEncryption.IsSignatureValid("hash*DEVICE*2030-01-01", "bm90IGEgc2lnbmF0dXJl", keys.PublicKey));
        Assert.False(OzFeatureEncryption.IsSignatureValid("hash*DEVICE*2030-01-01", signature, new OzRSAKeys(true, 2048).PublicKey));
    }

    [Fact]
    public void CommandLineValuesAreTakenOffTheFront()
    {
        // IMAP: APPEND "My Folder" (\Seen) {12}
        string rest = "\"My Folder\" (\\Seen) {12}";
        // Each call returns the value inside the given delimiters and leaves rest holding what
        // follows it. Once rest is used up, a call gives an empty string.
        Assert.Equal("My Folder", CyneTraStrings.ChopQuotedVar(ref rest, '"'));
        Assert.Equal("\\Seen", CyneTraStrings.ChopQuotedVar(ref rest, '(', ')'));
        Assert.Equal("12", CyneTraStrings.ChopQuotedVar(ref rest, '{', '}'));
        Assert.Equal("", CyneTraStrings.ChopQuotedVar(ref rest, '"'));

        // IMAP: LIST "" INBOX (an unquoted atom runs to the next space)
        rest = "\"\" INBOX";
        Assert.Equal("", CyneTraStrings.ChopQuotedVar(ref rest, '"', '\0'));
        Assert.Equal("INBOX", CyneTraStrings.ChopQuotedVar(ref rest, '"', '\0'));

        Assert.Equal(new[] { "a@x.com", "b@y.com" }, CyneTraStrings.GetSemicolonSeparatedValues(" a@x.com;; b@y.com ;"));

        // Chat addresses carry the station after a second '@'.
        CyneTraStrings.GetConnectionIDAndStation("bob@localhost@1a2b_OZEKI", out string id, out string station);
        Assert.Equal("bob@localhost", id);
        Assert.Equal("1a2b_OZEKI", station);
    }
}
