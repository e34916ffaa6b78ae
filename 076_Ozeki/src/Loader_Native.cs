/*
 * Overrides the three OzLoader creation hooks with empty bodies, so calling them does nothing.
 */
namespace Ozeki
{
    public class Loader_Native : OzLoader
    {

        public override void CreateTypes(object context)
        {

        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {

        }
    }

}
