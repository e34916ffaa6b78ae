/*
 * Registers no types or features; CreateApps allows desktop and start-menu placement under an
 * "Ozeki" subfolder, then installs the AI app if it isn't installed.
 */
using System.Linq.Expressions;

namespace Ozeki
{
	public class Loader_AI : OzLoader
	{
		public override void CreateTypes (object context)
		{
		}
		public override void CreateFeatures(object context)
		{
		}

		public override void CreateApps(object context)
		{
			OzAppAI.Instance.CanInstallOnDesktop = true;
			OzAppAI.Instance.CanInstallInStartMenu = true;
			OzAppAI.Instance.StartmenuSubfolder = "Ozeki";
			OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppAI.Instance);
		}
	}
}
