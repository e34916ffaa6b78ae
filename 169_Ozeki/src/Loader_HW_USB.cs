/*
 * Adds the USB feature singleton to the feature manager; creates no types or apps.
 */
namespace Ozeki
{
	public class Loader_HW_USB : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureUSB.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}
}
