/*
 * Plugs gateway types into the loader: CreateTypes registers one implementation each for
 * IOzSMSApplication and OzPower, while the feature and app hooks add nothing.
 */
using System.Xml.Serialization;

namespace Ozeki
{
    public class Loader_Gateway : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_UserStandard));
            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerSenderID));
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
