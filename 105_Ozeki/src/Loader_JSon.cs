/*
 * Overrides the three OzLoader creation hooks with empty bodies, so this loader creates nothing.
 */
using Ozeki.Ui.TaskProcess;

namespace Ozeki
{
    public class Loader_JSon : OzLoader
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
