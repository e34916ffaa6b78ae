/*
 * Registers the Modbus feature with the feature manager at load time; the type and app creation
 * steps add nothing.
 */
namespace Ozeki

{
    public class Loader_Modbus : OzLoader
    {

        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureModbus.Instance);
        }

        public override void CreateApps(object context)
        {
        }

    }
}
