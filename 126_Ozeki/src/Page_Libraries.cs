/*
 * Shows the admin view of the persistent list of referenced libraries, and gives other code the
 * names of those libraries.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_Libraries : OzGPC_List_FullWidth
    {
        /// <summary>
        /// Constructs Page_Libraries.
        /// </summary>
        public Page_Libraries()
        {
            OzGPC admin = OzAssemblyManager.Instance.Admin();
            Add(admin);
        }

        public static List<string> ReferencedAssemblies()
        {
            // Projects each stored item to its assembly name, e.g. the defaults give System.dll
            // and mscorlib.dll.
            return OzAssemblyManager.Instance.Select(x => x.ReferencedAssembly);
        }
    }
}
