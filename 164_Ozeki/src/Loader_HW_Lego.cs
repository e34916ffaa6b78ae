/*
 * Loader that only adds the Lego feature singleton to the feature manager; it creates no types or
 * apps of its own.
 */
using Ozeki.Ext.HW;
using Ozeki.Ext.HW.SerialPorts;

namespace Ozeki
{
    public class Loader_HW_Lego : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureLego.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
