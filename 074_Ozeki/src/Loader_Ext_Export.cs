/*
 * Loader whose type, feature and app phases are all empty, so loading it registers nothing.
 */
namespace Ozeki
{
    public class Loader_Ext_Export : OzLoader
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
