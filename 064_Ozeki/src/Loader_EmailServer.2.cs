/*
 * Loader for the e-mail server module; only the feature step does work, registering the e-mail
 * server feature singleton with the feature manager.
 */
namespace Ozeki
{
    public class Loader_EmailServer : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureEmailServer.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
