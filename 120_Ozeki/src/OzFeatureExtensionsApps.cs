/*
 * Registers the application feature. It supplies two wildcard DLL name patterns, declares the
 * system and platform extension features as its dependencies, and exposes one lazily created
 * shared instance through a double-checked lock.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Applications")]
    public class OzFeatureExtensionsApps : OzFeatureExtensions
    {
        private static readonly object _sync = new object();

        private static OzFeatureExtensionsApps _instance;
        protected override List<string> FileNameMatch()
        {
            return new List<string>() { "OzApp.*.dll", "App.*.dll" };
        }
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { 
                OzFeatureExtensionsSystem.Instance, OzFeatureExtensionsPlatform.Instance 
            };
        }
        public static new OzFeatureExtensionsApps Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // The lock and the second null check stop two threads that both saw null from
                // creating separate instances.
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureExtensionsApps();
                    return _instance;
                }
            }
        }
    }
}
