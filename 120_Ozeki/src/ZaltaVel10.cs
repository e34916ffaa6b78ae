/*
 * Kernel for this product: it loads the stored configuration once, registers its feature set with
 * the feature manager, then runs the base initialization. The loaded config decides whether
 * diagnostics such as thread registration and performance timing are active.
 */
namespace Ozeki
{
    public class ZaltaVel10 : ZaltaVelWithFeatureManager
    {
        public override void Initalization()
        {
            // The config is loaded before any feature is added, so EnableDiagnostics already holds
            // the stored value when features are registered.
            CreateConfig();

            OzFeatureManager.Instance.Add(OzFeatureVersionUpgrade.Instance);
            OzFeatureManager.Instance.Add(OzFeatureAuthentication.Instance);

            OzFeatureManager.Instance.Add(OzFeatureApps.Instance);
            OzFeatureManager.Instance.Add(OzFeaturePreCache.Instance);
            OzFeatureManager.Instance.Add(OzFeatureCommunication.Instance);
            OzFeatureManager.Instance.Add(OzFeatureNet.Instance);
            OzFeatureManager.Instance.Add(OzFeatureWebserver.Instance);
            OzFeatureManager.Instance.Add(OzFeatureMyComputer.Instance);
            OzFeatureManager.Instance.Add(OzFeatureServers.Instance);
            OzFeatureManager.Instance.Add(OzFeatureDesktop.Instance);

            OzFeatureManager.Instance.Add(OzFeatureApps.Instance);
            OzFeatureManager.Instance.Add(OzFeatureExtensionsApps.Instance);
            OzFeatureManager.Instance.Add(OzFeatureExtensionsSystem.Instance);

            // Standard features are added after the product-specific ones, and base.Initalization
            // runs last.
            OzFeatureManager.Instance.AddStandardFeatures();

            base.Initalization();
        }

        protected void CreateConfig()
        {
            // A config already set on OzProgram is kept, so repeated calls do not reload it.
            if (OzProgram.Config != null)
            {
                return;
            }

            OzProgram.Config = OzConfigManager.Instance.Select<ZaltaVelConfig10>(OzConf_KernelBase.ConfigID);
            // Diagnostics follow the stored setting; a change of it takes effect at the next start.
            OzFeatureMyComputer.EnableDiagnostics = OzProgram.Config.EnableDiagnostics;
        }
    }
}
