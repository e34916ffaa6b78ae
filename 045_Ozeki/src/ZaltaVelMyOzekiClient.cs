/*
 * Kernel for the client profile. Its initialization creates the kernel log source, calls
 * CreateConfig, registers four features, initializes them and logs a device description.
 */
namespace Ozeki
{
    public class ZaltaVelMyOzekiClient : ZaltaVel10
    {
        public override void Initalization()
        {
            OzProgram.LogSource =  OzLogSource.Create("Kernel");
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "Configuring MyOzeki Client system...");

            CreateConfig();

            OzFeatureManager.Instance.Add(OzFeatureExtensionsPlatform.Instance);
            OzFeatureManager.Instance.Add(OzFeatureExtensionsSystem.Instance);
            OzFeatureManager.Instance.Add(OzFeatureEmbeddedResources.Instance);
            OzFeatureManager.Instance.Add(OzFeatureTrayIcon.Instance);

            // Initialization runs only after all four features are added, so each one is
            // registered in the manager before any of them is initialized.
            OzFeatureManager.Instance.InitializeFeatures();

            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "System: " + OzDeviceDescriptionHelper.Instance.GetDeviceDescriptionString());
        }
    }
}
