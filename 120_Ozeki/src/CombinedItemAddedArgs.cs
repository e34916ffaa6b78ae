/*
 * Event data that carries the list item that was added.
 */
using System;

namespace Ozeki
{
    public class CombinedItemAddedArgs : EventArgs
    {
        public OzCombinedListItem Item { get; private set; }

        public CombinedItemAddedArgs(OzCombinedListItem item)
        {
            Item = item;
        }
    }
}
