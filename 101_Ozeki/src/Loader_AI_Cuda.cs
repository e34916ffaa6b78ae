/*
 * Registers the AI CUDA module with the loader; its type, feature and app creation steps currently
 * add nothing.
 */
using Ozeki.Libs.Ozeki;

namespace Ozeki
{
    public class Loader_AI_Cuda : OzLoader
    {
        #region OzLoader Members
        public override void CreateTypes(object context)
        {

        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {

        }
        #endregion OzLoader Members
    }
}
