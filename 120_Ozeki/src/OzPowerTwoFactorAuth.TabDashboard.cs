/*
 * Adds a "2FA" tab, backed by a dashboard component bound to this power, after the tabs the base
 * class provides.
 */
namespace Ozeki;

public partial class OzPowerTwoFactorAuth
{
	public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
	{
		var list = base.GetTabs(r);

		list.Add(createTabDashboard());

		return list;
	}

	private OzProvidedTabPage createTabDashboard()
	{
		string tabName = "2FA";
		var gpc = new OzGPC_PowerTwoFactorAuthDashboard(this);
		return new OzProvidedTabPage(tabName, gpc);
	}
}
