
/*
 * Registers the e-mail feature singleton with the feature manager at load; type and app creation
 * add nothing.
 */
namespace Ozeki
{
    public class Loader_Email :OzLoader
    {
        public override void CreateTypes(object context)
        {

        }
        public override void CreateFeatures(object context)
        {


            OzFeatureManager.Instance.Add(OzFeatureEmail.Instance);
        }

        public override void CreateApps(object context)
        {

        }
    }
}
