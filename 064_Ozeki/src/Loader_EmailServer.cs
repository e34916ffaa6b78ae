/*
 * Registers the e-mail server feature with the feature manager; type and app creation add nothing.
 */
namespace Ozeki
{
	public class Loader_EmailServer : OzLoader
	{
		public override void CreateTypes(object? context)
		{
		}

		public override void CreateFeatures(object? context)
		{
			OzFeatureManager.Instance.Add(OzFeatureEmailServer.Instance);
		}

		public override void CreateApps(object? context)
		{
		}
	}
}
