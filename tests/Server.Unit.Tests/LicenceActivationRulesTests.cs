/*
 * Checks what licence activation and the version-update check refuse. The licence manager's static
 * instance is swapped through reflection for one rooted in a temporary folder, and the original is
 * put back in finally so later tests see it.
 */
using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// The licence activator (086) and the version-update eligibility check (048): what they refuse.
[Collection("Connection manager")]
public class LicenceActivationRulesTests
{
    [Fact]
    public void DownloadedCodesAreStoredButAnUnverifiedCodeActivatesNothing()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-licenses-" + Guid.NewGuid().ToString("N"));
        FieldInfo instance = typeof(OzLicenseCodeManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = instance.GetValue(null);
        try
        {
            instance.SetValue(null, OzLicenseCodeManager.CreateInstance(dir));
            // The text gives the serial after "Serial:" and the activation code after "Result:".
            // That code must be stored as given, yet it must not make SMSWALL Activated.
            OzLicenseActivator.DownloadSerialAndActivationCodes("Serial:ABC. Result:SMSWALL;P:2099.12.31.;AB;HASH;NOSIGNATURE", null);

            OzLicenseCode stored = OzLicenseCodeManager.Instance.FindOrCreateSerialNumber("ABC");
            Assert.Equal("SMSWALL;P:2099.12.31.;AB;HASH;NOSIGNATURE", stored.ActivationCode);
            Assert.NotEqual(OzLicenseState.Activated, OzLicenseCodeManager.Instance.GetLicenseState("SMSWALL"));
        }
        finally
        {
            instance.SetValue(null, saved);
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    [Fact]
    public void WithoutLicenseCodesNoVersionUpdateIsAllowed()
    {
        // A new, empty temporary file and an empty code list leave nothing to find eligibility in.
        Assert.False(OzVersionUpdateCheck.checkEligibility(Path.GetTempFileName(), new string[0], "2026.01.01", out string error));
        Assert.Equal("No valid license codes found.", error);
    }
}
