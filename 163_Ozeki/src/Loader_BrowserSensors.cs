namespace Ozeki
{
    /// <summary>
    /// Loader class for instantiating and building the components of the BrowserSensors extension.
    /// </summary>
    public class Loader_BrowserSensors : OzLoader
    {
        /// <inheritdoc/>
        public override void CreateTypes(object context)
        {
        }

        /// <inheritdoc/>
        public override void CreateFeatures(object context)
        {
            // The combined feature is registered with the manager and made a dependency of the
            // desktop feature so it loads with it.
            OzFeatureManager.Instance.Add(OzFeature_All_BrowserSensors.Instance);
            OzFeatureDesktop.Instance.AddDependency(OzFeature_All_BrowserSensors.Instance);
        }

        /// <inheritdoc/>
        public override void CreateApps(object context)
        {
        }
    }
}
