/*
 * Subclasses OzLoader with three creation overrides, for types, features and apps, each of which
 * ignores its context argument and does nothing.
 */
using Ozeki.Base;
using Ozeki.Libs.XMath;
using Ozeki.Libs.Database;
using System.Reflection.Emit;

namespace Ozeki
{
    public class Loader_Ext_Database_Ozeki : OzLoader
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
