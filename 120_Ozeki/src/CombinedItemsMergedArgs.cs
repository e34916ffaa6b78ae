using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The items a combined list produced by applying its rules.
    /// </summary>
    public class CombinedItemsMergedArgs<U> : EventArgs
    {
        public List<U> Items { get; private set; }

        public CombinedItemsMergedArgs(List<U> items)
        {
            Items = items;
        }
    }
}
