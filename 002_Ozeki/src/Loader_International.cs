/*
 * Registers the international feature with the feature manager; it creates no types or apps of its
 * own.
 */
using Ozeki;

namespace Ozeki
{
	public class Loader_International : OzLoader
	{
		public override void CreateTypes(object context)
		{

		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureInternational.Instance);
		}

		public override void CreateApps(object context)
		{

		}
	}
}
