/*
 * System extension feature that builds its DLL name patterns from the process bitness. It declares
 * the platform feature as its only dependency and is shared through a lazily created,
 * double-checked instance.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("System extensions")]
    public class OzFeatureExtensionsSystem : OzFeatureExtensions
    {
        private static readonly object _sync = new object();

        private static OzFeatureExtensionsSystem _instance;
        protected override List<string> FileNameMatch()
        {
            var ret = new List<string>();

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so only the matching
            // Ext64 or Ext32 patterns are added. A 64-bit process therefore gets five patterns:
            // the two Ext64 ones plus the three shared ones below.
            if (IntPtr.Size == 8)
            {
                ret.Add("OzFramework2.Ext64.*.dll");
                ret.Add("Ozeki.Ext64.*.dll");
            }
            else
            {
                ret.Add("OzFramework2.Ext32.*.dll");
                ret.Add("Ozeki.Ext32.*.dll");
            }

            ret.Add("OzFramework2.Ext.*.dll");
            ret.Add("Ozeki.Ext.*.dll");
            ret.Add("Ozeki.GUI.*.dll");

            return ret;
        }
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureExtensionsPlatform.Instance };
        }
        public static new OzFeatureExtensionsSystem Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureExtensionsSystem();
                    return _instance;
                }
            }
        }
    }
}
