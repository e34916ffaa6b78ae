using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The type selector display for a selector that stands alone on its page (not inside a
    /// parent type selector): the same list of kinds, marked for its own style.
    /// </summary>
    public class OzGPC_TypeSelectorDisplay_Solo : OzGPC_TypeSelectorDisplay
    {
        public OzGPC_TypeSelectorDisplay_Solo(List<Type> types) : base(types)
        {
            AddClass("TypeSelectorDisplaySolo");
        }
    }
}
