using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Loader object, used for loading extension blocks
    /// </summary>
    public class Loader_Diagnostics : OzLoader
    {
        /// <summary>
        /// load custom data types here
        /// </summary>
        /// <param name="context">loader context</param>
        public override void CreateTypes(object context)
        {

        }

        /// <summary>
        /// load configuration features here
        /// </summary>
        /// <param name="context">loader context</param>
        public override void CreateFeatures(object context)
        {
            // Registers the diagnostics feature singleton with the feature manager, so the gateway
            // lists it among its configuration features.
            OzFeatureManager.Instance.Add(OzFeatureDiagnostics.Instance);
        }

        /// <summary>
        /// load common applications here
        /// </summary>
        /// <param name="context">loader context</param>
        public override void CreateApps(object context)
        {
        }

    }
}
