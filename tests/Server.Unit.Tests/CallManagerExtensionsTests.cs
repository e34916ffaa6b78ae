using Ozeki.Common.License;
using Ozeki.VoIP;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The call manager's hooks (025): a call filter needs an activated VoIP SDK licence, which the
/// program does not hold, so installing one is refused and no filter is set.
/// </summary>
public class CallManagerExtensionsTests
{
    [Fact]
    public void ACallFilterIsRefusedWithoutAnActivatedSdkLicence()
    {
        var extensions = new CallManagerExtensions();

        var error = Assert.Throws<LicenseException>(() => extensions.CallFilter = null);

        Assert.Equal(30007, error.ErrorCode);
        Assert.NotEqual(LicenseData.LicenseTypes.Activated, LicenseManager.Instance.LicenseType);
    }
}
