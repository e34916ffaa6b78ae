/*
 * Registers the installer singleton with the feature manager while loading; the type and app steps
 * do nothing.
 */
using Ozeki;

namespace Ozeki
{
	public class Loader_Installer : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureInstaller.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}
}
