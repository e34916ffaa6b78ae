/*
 * On Windows, installs the service manager singleton as the process's service provider during type
 * creation. Elsewhere it does nothing, and the feature and app stages add nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;

namespace Ozeki {
    public class Loader_Service_Windows : OzLoader {
        public override void CreateTypes(object context)
        {
            if (!CyneTraWindows.IsRunningOnWindows())
            {
                return;
            }
            OzServiceProviderFactory_Windows.TakeOver();
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
