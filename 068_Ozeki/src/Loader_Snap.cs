/*
 * Registers the Snap extensions feature and installs the Snap app if it is not installed yet. The
 * app may be placed on the desktop and appears under an Education start-menu subfolder.
 */
namespace Ozeki
{
	public class Loader_Snap : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeature_All_SnapExtensions.Instance);
		}

		public override void CreateApps(object context)
		{
			FenreRaSnap.Instance.CanInstallOnDesktop = true;
			FenreRaSnap.Instance.StartmenuSubfolder = "Education";
			OzAppMan_Installed.Instance.InstallIfNotInstalled(FenreRaSnap.Instance);
		}
	}
}
