/*
 * Loader hooks that register the gateway's selectable types and install its app. CreateFeatures is
 * left empty, so only CreateTypes and CreateApps have any effect.
 */
using Ozeki;
using Ozeki.Common;
using System.Linq.Expressions;
using Ozeki.Mobile;
using Ozeki.Gui;
using Ozeki.Export;

namespace Ozeki
{
	public class Loader_SMSGateway : OzLoader
	{
		public override void CreateTypes(object context)
		{
			OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_UserStandard));
			OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerCredits));
			OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerSenderID));
		}
		//................................................
		public override void CreateFeatures(object context)
		{
			// does nothing
		}
		//................................................
		public override void CreateApps(object context)
		{
			// The install flags and start menu subfolder are set before InstallIfNotInstalled, so
			// they are already in place when that call installs the app.
			OzAppSMSGw.Instance.CanInstallOnDesktop = true;
			OzAppSMSGw.Instance.CanInstallInStartMenu = true;
			OzAppSMSGw.Instance.StartmenuSubfolder = "Messaging";

			OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppSMSGw.Instance);
		}
		//................................................
	}
}
