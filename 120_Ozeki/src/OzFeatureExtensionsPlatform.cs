/*
 * Platform extension feature that supplies one wildcard DLL name pattern, depends on no other
 * feature, and is shared through a lazily created instance. The system and application features
 * both list it as a dependency, so it sits at the bottom of that chain.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Platform extensions")]
    public class OzFeatureExtensionsPlatform : OzFeatureExtensions
    {
        private static readonly object _sync = new object();

        private static OzFeatureExtensionsPlatform _instance;
        protected override List<string> FileNameMatch()
        {
            return new List<string>() { "Ozeki.Platform.*.dll" };
        }
        protected override void DoInitialize()
        {
            base.DoInitialize();
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // Returns an empty array, not null, to state that this feature has no dependencies.
            return new OzFeature[0];
        }

        public static new OzFeatureExtensionsPlatform Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureExtensionsPlatform();
                    return _instance;
                }
            }
        }
    }
}
