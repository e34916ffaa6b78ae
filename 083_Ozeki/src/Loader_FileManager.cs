/*
 * Loader hook that registers the file manager feature singleton with the feature manager; it
 * creates no types or apps.
 */
namespace Ozeki
{
	public class Loader_FileManager : OzLoader
	{
		public override void CreateTypes(object context)
		{ }

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureFileManager.Instance);
		}

		public override void CreateApps(object context)
		{ }
	}
}
