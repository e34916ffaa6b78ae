/*
 * Contributes no types or apps; its only job is to add the SMS testing feature singleton to the
 * feature manager while features are created.
 */
namespace Ozeki
{
    public class Loader_Testing : OzLoader
    {
        public Loader_Testing()
        {

        }

        #region Properties


        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureSMSTesting.Instance);
        }

        public override void CreateApps(object context)
        {
        }

        #endregion
    }
}
