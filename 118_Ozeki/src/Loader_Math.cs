/*
 * An OzLoader whose type, feature and app creation hooks all have empty bodies and ignore their
 * context argument.
 */
using OzekiProjectDefinition;

namespace Ozeki
{
    public class Loader_Math : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        { }
    }
}
