using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// The Loader for the Bluetooth extension
    /// </summary>
    public class Loader_HW_BlueTooth : OzLoader
    {
        /// <summary>
        /// See base class for more info.
        /// </summary>
        /// <param name="context"></param>
        public override void CreateTypes(object context)
        {
        }

        /// <summary>
        /// See base class for more info.
        /// </summary>
        /// <param name="context"></param>
        public override void CreateFeatures(object context)
        {
            // The feature must be registered here, because only registered features are
            // initialized, started and stopped.
            OzFeatureManager.Instance.Add(OzFeatureBlueTooth.Instance);
        }

        /// <summary>
        /// See base class for more info.
        /// </summary>
        /// <param name="context"></param>
        public override void CreateApps(object context)
        {
        }
    }
}
