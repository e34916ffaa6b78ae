/*
 * Registers OzC_AppStarter with the type selectors for both IOzSMSApplication and OzC_Application
 * when CreateTypes runs.
 */
using System;

namespace Ozeki
{
    public class Loader_AppStarter : OzLoader
    {
        public override void CreateTypes(Object context)
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_AppStarter));
            OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_AppStarter));
        }
    }
}
